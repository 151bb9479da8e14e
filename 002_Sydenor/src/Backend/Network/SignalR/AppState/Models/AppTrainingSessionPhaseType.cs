/*
 * Session phases in declared order Loading, Warmup, Countdown, Active, Cooldown, Summary, with
 * values zero to five.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppTrainingSessionPhaseType
	{
		Loading,
		Warmup,
		Countdown,
		Active,
		Cooldown,
		Summary,
	}
}
