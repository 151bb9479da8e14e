/*
 * Training states None, Prepared, Running, Paused and Finished, JSON-converted by
 * CamelCaseEnumConverter; None is the default.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppStateTrainingState
	{
		None,
		Prepared,
		Running,
		Paused,
		Finished,
	}
}
