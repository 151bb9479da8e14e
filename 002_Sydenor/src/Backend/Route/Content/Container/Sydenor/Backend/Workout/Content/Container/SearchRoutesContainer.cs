/*
 * Recommendable composite container for route search results, which exposes its metadata as
 * SearchRoutesMetaData.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Content.Container;

namespace Sydenor.Backend.Route.Content.Container.Sydenor.Backend.Workout.Content.Container
{
	public class SearchRoutesContainer : RecommendableCompositeContainer
	{
		/// <summary>
		/// The "as" cast returns null when the stored metadata is of some other type.
		/// </summary>
		public SearchRoutesMetaData SearchMetaData => base.MetaData as SearchRoutesMetaData;

		/// <summary>
		/// Hides the base property so that any use of MetaData produces a compile-time obsolete
		/// warning.
		/// </summary>
		[Obsolete("Use SearchMetaData instead of MetaData")]
		public new ContentContainerMetaData MetaData => base.MetaData;
		
		public SearchRoutesContainer(
			IAddressable parentAddress,
			List<IContentContainer> containers,
			SearchRoutesMetaData metaData,
			bool preload,
			bool canLoadMore) : base(parentAddress.WithComponent($"{typeof(SearchRoutesMetaData)}"), containers, metaData, preload, canLoadMore)
		{
		}
	}
}
