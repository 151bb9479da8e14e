/*
 * Serializable badge template data: two image URLs and a text color, mapped to camelCase JSON
 * names.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Career
{
	[Serializable]
	public class TemplateBadgeData
	{
		[JsonPropertyName("highResolutionUrl")]
		public string HighResolutionUrl;

		[JsonPropertyName("lowResolutionUrl")]
		public string LowResolutionUrl;

		[JsonPropertyName("textColor")]
		public string TextColor;
	}
}
