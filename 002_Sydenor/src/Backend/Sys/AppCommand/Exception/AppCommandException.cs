/*
 * Exceptions that carry the command that failed, so a handler can inspect it. The base constructor
 * is protected, so only subclasses can be thrown. The not-supported variant builds its message
 * from the runtime type names of the command and of the processor or dispatcher that rejected it.
 */
using System;

namespace Sydenor.Backend.Sys.AppCommand.Exception
{
    public class AppCommandException : System.Exception
    {
        public IAppCommand Command { get; }

        protected AppCommandException(IAppCommand command, string message, System.Exception innerException = null)
            : base(message, innerException)
        {
            Command = command;
        }
    }

    public class AppCommandNotSupportedException : AppCommandException
    {
        public AppCommandNotSupportedException(IAppCommand command, IAppCommandProcessor processor)
            : base(command, $"Command {command.GetType().Name} is not supported by processor {processor.GetType().Name}")
        {
        }

        public AppCommandNotSupportedException(IAppCommand command, IAppCommandDispatcher dispatcher)
            : base(command, $"Command {command.GetType().Name} can not be resolved by {dispatcher.GetType().Name}")
        {
        }
    }
}
