/*
 * Routes each command to a registered processor and keeps at most one processor per supported
 * command type. Processors registered as user processors are also tracked in a second list.
 * UnregisterUserProcessors removes just those and leaves the others in place.
 */
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Sys.AppCommand.Exception;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Sys.AppCommand
{
	public class AppCommandDispatcher : IAppCommandDispatcher
	{
		private readonly List<IAppCommandProcessor> processors = new List<IAppCommandProcessor>();
		private readonly List<IAppCommandProcessor> userProcessors = new List<IAppCommandProcessor>();

		public void RegisterAsUserProcessor(IAppCommandProcessor processor)
		{
			Register(processor);
			userProcessors.Add(processor);
		}

		public void Register(IAppCommandProcessor processor)
		{
			// A duplicate command type throws before anything is added, so on failure both lists
			// stay unchanged.
			if (processors.Any(p => p.SupportedCommandType == processor.SupportedCommandType))
			{
				throw new Exception($"Failed to register processor. There can be only one processor of {processor.SupportedCommandType}");
			}
			processors.Add(processor);
		}

		public void UnregisterUserProcessors()
		{
			foreach (var processor in userProcessors)
			{
				processors.Remove(processor);
			}
			userProcessors.Clear();
		}

		public void Dispatch(IAppCommand command)
		{
			// The first processor in registration order whose IsSupported accepts the command
			// handles it. With no match, AppCommandNotSupportedException is thrown.
			var processor = processors.FirstOrDefault(p => p.IsSupported(command));
			if (processor == null)
			{
				throw new AppCommandNotSupportedException(command, this);
			}

			processor.Process(command);
		}
	}
}
