/*
 * Kinds of training session, JSON-converted by CamelCaseEnumConverter; workouts appear as plain,
 * power-control and slope-control members.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
	[JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
	public enum AppTrainingSessionType
	{
		Training,
		Workout,
		Event,
		WatchMode,
		PowerControlWorkout,
		SlopeControlWorkout
	}
}
