/*
 * Whether the app is in a ride; Ride is zero, so the default is Ride, not NoRide.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppStateType
	{
		Ride,
		NoRide
	}
}
