/*
 * Tile for a workout collection. It shows the name, item count and image, and when the collection
 * has no items it switches to an empty view with a description, an optional icon and an optional
 * link. The click action follows the same split. A collection with items opens its detail screen.
 * An empty one opens the link when there is one and the platform is not tvOS. Otherwise the tile
 * has no click action.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.WorkoutCollection.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
	public class WorkoutCollectionTile : Tile
	{
		private readonly Label titleLabel;
		private readonly Label countLabel;
		private readonly RemoteImage image;

		private readonly VisualElement emptyView;
		private readonly Label emptyViewTitle;
		private readonly Label emptyViewDescription;
		private readonly RemoteImage emptyViewIcon;
		private readonly VisualElement emptyViewLink;

		public WorkoutCollectionTile(TileSizeType sizeType, WorkoutCollectionTileViewModel data = null) :
			this(UitkTileAssets.GetWorkoutCollectionTile(sizeType).CloneTree(), data)
		{
		}

		public WorkoutCollectionTile(VisualElement root, WorkoutCollectionTileViewModel data = null) : base(root)
		{
			titleLabel = root.AssertQ<Label>("TitleLabel");
			countLabel = root.AssertQ<Label>("CountLabel");
			image = root.AssertQ<RemoteImage>("Image");

			emptyView = root.AssertQ("EmptyView");
			emptyViewTitle = root.AssertQ<Label>("Title");
			emptyViewDescription = root.AssertQ<Label>("Description");
			emptyViewIcon = root.AssertQ<RemoteImage>("Icon");
			emptyViewLink = root.AssertQ("Link");

			// The empty view starts hidden until Set decides whether it is needed.
			emptyView.SetDisplay(false);
			if (data != null)
			{
				Set(data);
			}
		}

		public void Set(WorkoutCollectionTileViewModel data)
		{
			titleLabel.text = data.Name.ToUpper();
			countLabel.text = I18n.Get(nameof(I18n.CollectionTileViewWorkoutsCountLabel), data.ItemsCount);
			image.Url = data.ImageUrl;

			// The empty view fields are filled only for an empty collection. With items, those
			// fields keep their previous values but stay hidden.
			if (data.ItemsCount > 0)
			{
				emptyView.SetDisplay(false);
			}
			else
			{
				emptyView.SetDisplay(true);

				emptyViewTitle.text = data.Name.ToUpper();
				emptyViewDescription.text = data.Description;
				emptyViewIcon.Url = data.IconUrl;
				emptyViewIcon.SetDisplay(!string.IsNullOrEmpty(data.IconUrl));
				// The link's visibility uses the same condition as the link click in
				// SetClickAction, so a shown link always has a matching action.
				emptyViewLink.SetDisplay(!string.IsNullOrEmpty(data.LinkUrl) && !Platform.IsTvOs);
			}

			SetClickAction(data);

			Root.DeactivateChildrenPicking();
		}

		public void SetClickAction(WorkoutCollectionTileViewModel data)
		{
			if (data.ItemsCount > 0)
			{
				ClickAction = () => Screens.Push(new CollectionDetailScreenAddress(data.Slug, "Workout"));
			}
			else
			{
				if (!string.IsNullOrEmpty(data.LinkUrl) && !Platform.IsTvOs)
				{
					// The async open is started from the click handler without being awaited here.
					ClickAction = () => OpenUrl(data.LinkUrl).AsyncCall();
				}
				else
				{
					// A null action lets SetGridMargins drop the pointer cursor class.
					ClickAction = null;
				}
			}
		}
		
		public override void SetGridMargins()
		{
			base.SetGridMargins();
			// The cursor class is removed after the base call, so an empty tile without a link
			// does not show a pointer cursor.
			if (ClickAction == null)
				Root.RemoveFromClassList("custom-cursor--pointer");
		}

		/// <summary>
		/// The method first tries to add auth to the URL. If the tile is detached while that await
		/// runs, nothing opens. Any exception, including a malformed URL rejected by the Uri
		/// constructor, is logged, and the raw URL is opened instead.
		/// </summary>
		private async Task OpenUrl(string targetUrl)
		{
			try
			{
				var urlProvider = IoC.Get<SydenorUrlProvider>();
				var enrichedUri = await urlProvider.EnrichUrlWithAuth(new Uri(targetUrl));

				if (IsDetached)
					return;
				
				UIUtils.OpenUrl(enrichedUri);
			}
			catch (Exception e)
			{
				Log.Warn(e, "Failed to open auth URL: {TargetUrl}", targetUrl);
				UIUtils.OpenUrl(targetUrl);
			}
		}
	}
}
