/*
 * Holds the ratebox info response; StringToEnumConverter turns the JSON "status" string into a
 * RateboxInfoStatus value.
 */
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Ratebox.Model
{
	public class RateboxInfoData
	{
		[JsonPropertyName("status")]
        [JsonConverter(typeof(StringToEnumConverter<RateboxInfoStatus>))]
		public RateboxInfoStatus Status { get; set; }
	}
}
