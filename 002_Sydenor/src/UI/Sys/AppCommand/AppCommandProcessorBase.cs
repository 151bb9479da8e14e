/*
 * Adapts a typed processor to the untyped interface, with T reported as the supported type.
 * Untyped commands are type-checked before the typed Process runs, and commands derived from T
 * also match.
 */
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Sys.AppCommand.Exception;
using System;

namespace Sydenor.UI.Sys.AppCommand
{
	public abstract class AppCommandProcessorBase<T> : IAppCommandProcessor
		where T : IAppCommand
	{
		public abstract void Process(T command);

		public Type SupportedCommandType { get => typeof(T); }

		public void Process(IAppCommand baseCommand)
		{
			if (!(baseCommand is T command))
			{
				throw new AppCommandNotSupportedException(baseCommand, this);
			}

			Process(command);
		}

		public bool IsSupported(IAppCommand command)
		{
			return command is T;
		}
	}
}
