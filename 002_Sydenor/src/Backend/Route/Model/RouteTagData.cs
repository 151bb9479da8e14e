/*
 * A tag's display name and slug, mapped to lowercase JSON property names.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Model
{
	public class RouteTagData
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("slug")]
		public string Slug { get; set; }
	}
}
