/*
 * Carries one career badge deserialized from JSON; LockedUrl reads the "urlInactive" property, and
 * Template holds nested template data.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Career
{
	[Serializable]
	public class CareerBadgeData
	{
		[JsonPropertyName("id")]
		public string Id;

		[JsonPropertyName("title")]
		public string Title;

		[JsonPropertyName("url")]
		public string Url;

		[JsonPropertyName("urlInactive")]
		public string LockedUrl;
    
		[JsonPropertyName("template")]
		public TemplateBadgeData Template;
	}
}
