/*
 * A named group of route tags, mapped to lowercase JSON names, with its tags as an array.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Model
{
	public class RouteTagGroupData
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("slug")]
		public string Slug { get; set; }

		[JsonPropertyName("tags")]
		public RouteTagData[] Tags { get; set; }
	}
}
