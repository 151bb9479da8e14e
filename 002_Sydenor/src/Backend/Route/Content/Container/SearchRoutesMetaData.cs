/*
 * Metadata for a route-search container: optional tag groups, a tile style that defaults to
 * Medium, and an initial-content flag.
 */
using Sydenor.Backend.ContentProvider.Container;
using System.Collections.Generic;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.Content.Container
{
	public sealed class SearchRoutesMetaData : ContentContainerMetaData
	{
		public SearchRoutesMetaData(
			IReadOnlyList<RouteTagGroupData> tags = null,
			SwimLanePresentationStyle tileStyle = SwimLanePresentationStyle.Medium,
			bool initialContent = false) : base(null, null, null)
		{
			// The tag list is stored as given, and null is allowed.
			Tags = tags;
			TileStyle = tileStyle;
			InitialContent = initialContent;
		}

		public IReadOnlyList<RouteTagGroupData> Tags { get; }

		public SwimLanePresentationStyle TileStyle { get; }

		public bool InitialContent { get; }
	}
}
