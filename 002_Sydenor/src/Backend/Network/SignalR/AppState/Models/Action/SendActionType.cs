/*
 * Outgoing action kinds, JSON-converted by CamelCaseEnumConverter; FlashMessage is the only one.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Action
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum SendActionType
	{
		FlashMessage
	}
}
