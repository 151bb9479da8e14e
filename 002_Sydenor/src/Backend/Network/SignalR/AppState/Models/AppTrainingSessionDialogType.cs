/*
 * Dialogs a training session can show, JSON-converted by CamelCaseEnumConverter; None is zero and
 * is the default of CloseTrainingSessionDialog's parameter.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppTrainingSessionDialogType
	{
		None,
		ResumeOrRestartJustRide,
		RideNextDialog,
		PersonalRecordDialog,
		RateRouteDialog,
		RateWorkoutDialog,
		ConfirmTeleport,
		TeleportToFriend,
		NewFtpDialog,
		RideNextDialogJustRide
	}
}
