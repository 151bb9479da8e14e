/*
 * Request body for posting a rating: a numeric rating, free-text feedback and a decline flag.
 */
using ArApp.Bff.Model.Response;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Ratebox.Model
{
	public class RateboxRatingRequestData
	{
		[JsonPropertyName("rating")]
		public int Rating { get; set; }
		[JsonPropertyName("feedback")]
		public string Feedback { get; set; }
		/// <summary>
		/// DeclineRating is written to JSON as "notNow".
		/// </summary>
		[JsonPropertyName("notNow")]
		public bool DeclineRating { get; set; }
	}
}
