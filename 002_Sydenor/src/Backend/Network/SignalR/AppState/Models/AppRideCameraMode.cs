/*
 * Ride camera modes Front and AutoPanorama, JSON-converted by the named CamelCaseEnumConverter.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppRideCameraMode
	{
		Front,
		AutoPanorama,
	}
}
