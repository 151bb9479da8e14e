/*
 * Contract for a command handler that declares its command type, reports whether it supports a
 * given command, and processes it.
 */
using System;


namespace Sydenor.UI.Sys.AppCommand
{
    public interface IAppCommandProcessor
    {
        Type SupportedCommandType { get; }

        bool IsSupported(IAppCommand command);

        void Process(IAppCommand command);
    }
}
