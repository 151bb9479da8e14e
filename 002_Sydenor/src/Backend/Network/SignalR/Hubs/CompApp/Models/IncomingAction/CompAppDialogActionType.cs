/*
 * Dialog actions from CompApp, JSON-converted by CamelCaseEnumConverter; Default is zero and is
 * followed by ten named actions.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{

	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum CompAppDialogActionType
	{
		Default,
		Cancel,
		Resume,
		Restart,
		End,
		Next,
		Save,
		Skip,
		Continue,
		Primary,
		Secondary
	}
}
