/*
 * A processor names its command type and checks a command before processing it.
 */
using System;

namespace Sydenor.Backend.Sys.AppCommand
{
    public interface IAppCommandProcessor
    {
        Type SupportedCommandType { get; }

        bool IsSupported(IAppCommand command);
        void Process(IAppCommand command);
    }
}
