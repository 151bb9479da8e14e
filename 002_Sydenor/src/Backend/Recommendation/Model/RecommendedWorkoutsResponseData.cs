/*
 * Response payload for workout recommendations: it extends BaseRecommendationsResponseData with
 * the "workouts" JSON array, deserialized into WorkoutOverviewData items.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Workout.Model;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Recommendation.Model
{
	[Serializable]
	public class RecommendedWorkoutsResponseData : BaseRecommendationsResponseData
	{
		/// <summary>
		/// Stays null when the JSON has no "workouts" property, since no default is assigned.
		/// </summary>
		[JsonPropertyName("workouts")]
		public List<WorkoutOverviewData> Workouts { get; set; }
	}
}
