/*
 * Keeps a table of per-command fixes and passes a command through the matching fix only when some
 * fix flag is set. Null commands and commands with no registered fix come back unchanged.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Service;

public static class BleCommandFix
{
	/// <summary>
	/// Only SetSimParameters has a fix here; Lazy delays building it until a command of that type
	/// first needs it.
	/// </summary>
	private static readonly Dictionary<CommandType, Lazy<BaseCommandFix>> CmdFixes = new Dictionary<CommandType, Lazy<BaseCommandFix>>
	{
		{
			CommandType.SetSimParameters,
			new Lazy<BaseCommandFix>(() => new SimParametersFix())
		}
	};

	public static Command Apply(FixType fixesToApply, Command command)
	{
		if (fixesToApply == FixType.None || command == null)
		{
			return command;
		}
		if (CmdFixes.TryGetValue(command.Type, out var value))
		{
			return value.Value.Apply(fixesToApply, command);
		}
		return command;
	}
}
public abstract class BaseCommandFix
{
	public abstract CommandType CommandType { get; }

	public abstract Command Apply(FixType fixToApply, Command command);
}
