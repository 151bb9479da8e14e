/*
 * List-view item that hosts one swappable tile view, which TileRecyclingFactory supplies through
 * SwapTile. The item replaces its base selectable with a Button and routes clicks: first to the
 * optional HandleTileClick hook, then to the edit overlay in edit mode, otherwise to analytics and
 * the tile's own OnClicked. Edit mode and the per-address removal state are read through
 * delegates, so the owner decides them. Tile-view analytics are sent when a real, active tile is
 * swapped in and when the page reappears.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.SwimLane
{
	public class TileContainerView : UIListViewItem, INavigationTargetView, ISelectHandler, IAddressableAnalyticView
	{
		/// <summary>
		/// Static, so the manager is resolved from IoC once and shared by every instance.
		/// </summary>
		private static IUiAnalyticsManager uiAnalyticsManager;
		private IUiAnalyticsManager UiAnalyticsManager => uiAnalyticsManager ?? (uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>());

		public Action Selected;

		private BaseTileView tileView;
		private Button buttonComponent;
		private TileContainerEditOverlay editOverlay;
		private bool isSelectable = true;

		public ITileContainer RecentData { get; private set; }
		public UIView NavigationTarget => this.tileView;
		public override Selectable SelectableComponent => this.buttonComponent;
		public int ColumnIndex { get; set; }
		public int RowIndex { get; set; }

		/// <summary>
		/// Placeholder tiles are never treated as selectable, whatever SetSelectable was given.
		/// </summary>
		private bool IsTileSelectable => this.isSelectable && this.tileView != null && !(this.tileView is PlaceholderTileView);

		public IAddressableViewAnalyticsData AnalyticPath => this.RecentData?.ViewModel?.Analytics;

		public Func<IAddressable, bool> HandleTileClick { get; set; }
		public Func<bool> EditMode { get; set; }
		public Func<IAddressable, bool> EditModeSelected { get; set; }
		public Action<bool, ITileContainer> OnSelected { get; set; }
		public bool IsEditMode => EditMode?.Invoke() ?? false;

		public float Margin { get; set; } = 24f;

		public void EditModeUpdate()
		{
			if (IsEditMode)
			{
				this.editOverlay.Active = true;
				// EditModeSelected must be assigned whenever EditMode returns true, since it is
				// invoked without a check.
				this.editOverlay.InitState(EditModeSelected(RecentData?.Address));
			}
			else
			{
				this.editOverlay.Active = false;
			}

			if (this.tileView != null)
			{
				this.tileView.NeedsLayoutChildren = true;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Destroyed immediately rather than deferred, so that the Button added on the next
			// line is not blocked by the existing selectable.
			UnityEngine.Object.DestroyImmediate(base.SelectableComponent);

			this.buttonComponent = this.AddComponent<Button>();
			this.buttonComponent.onClick.AddListener(ButtonClick);
			// Unity's automatic navigation is off; SwimLaneView.Navigation sets this button's
			// links explicitly.
			UINavigation.SetNavigation(this.buttonComponent, UnityEngine.UI.Navigation.Mode.None);

			this.editOverlay = UIRect.Create<TileContainerEditOverlay>(transform, "editOverlay");
			this.editOverlay.Hidden = true;
			this.editOverlay.OnSelected = (selected) => { OnSelected?.Invoke(selected, RecentData); };

			this.AddComponent<MouseOverPointer>();
		}

		protected override void Start()
		{
			base.Start();

			// to avoid initialization with no tile
			if (this.tileView == null)
			{
				// An item that reaches Start without a tile, such as one created while the lane is
				// in mock mode, asks the factory for a placeholder.
				TileRecyclingFactory.Instance.RequestInitWithPlaceholder(this);
			}
		}

		protected override void OnDestroy()
		{
			// The field is cleared before the tile is handed to the factory, so this view no
			// longer references it.
			var tile = this.tileView;
			this.tileView = null;

			TileRecyclingFactory.Instance.OnContainerDestroy(this, tile);

			base.OnDestroy();
		}

		private void UpdateButton()
		{
			if (this.buttonComponent != null)
			{
				// The button tints the tile's graphic only when the tile is selectable; otherwise
				// button transitions affect nothing.
				this.buttonComponent.targetGraphic = IsTileSelectable ? this.tileView.ButtonTargetGraphic : null;
			}
		}

		private void ButtonClick()
		{
			if (!IsTileSelectable)
			{
				return;
			}

			if (HandleTileClick != null)
			{
				// A true result from the hook consumes the click, and no edit or open action
				// follows.
				if (HandleTileClick(RecentData?.Address))
				{
					return;
				}
			}

			if (EditMode?.Invoke() ?? false)
			{
				this.editOverlay.OnTileClicked();
			}
			else
			{
				UiAnalyticsManager.SendAddressableInteraction(this);
				this.tileView.OnClicked();
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			if (this.tileView != null)
			{
				this.tileView.Size = new Vector2(this.Width - this.Margin, this.Height);
				this.tileView.Position = Vector2.zero;
				this.tileView.NeedsLayoutChildren = true;
			}

			editOverlay.Width = this.Width;
			editOverlay.Height = this.Height;
			// Kept as the last sibling so the overlay draws above a tile that SwapTile added
			// later.
			editOverlay.SetAsLastSibling();
		}

		/// <returns>Previously set tile view (does not include the replacing tile). May be <c>null</c></returns>
		public BaseTileView GetCurrentTile()
		{
			return this.tileView;
		}

		public BaseTileView SwapTile(BaseTileView tile)
		{
			if (tile == null)
			{
				throw new ArgumentNullException(nameof(tile));
			}

			// The previous tile's callbacks are cleared so that, once returned to the caller, it
			// no longer calls back into this container.
			var previous = this.tileView;
			if (previous != null)
			{
				previous.Selected = null;
				previous.DimmedBackground = null;

				if (previous is AdvancedTileView previousAdvanced)
				{
					previousAdvanced.SuppressTags = null;
				}
			}

			this.tileView = tile;
			this.tileView.Parent = transform;

			this.tileView.Selected = () => this.Selected?.Invoke();
			// Both the dimming and tag-suppression callbacks read edit mode live, so later
			// EditModeUpdate calls change them without a swap.
			this.tileView.DimmedBackground = () => this.IsEditMode;
			if (this.tileView is AdvancedTileView d)
			{
				d.SuppressTags = () => this.IsEditMode;
			}

			if (EditMode?.Invoke() ?? false)
			{
				this.editOverlay.Active = true;
				this.editOverlay.InitState(EditModeSelected(RecentData?.Address));
			}
			else
			{
				this.editOverlay.Active = false;
			}

			this.NeedsLayoutChildren = true;
			this.UpdateButton();

			// Views are reported only for real tiles that are active in the hierarchy.
			if (!(tile is PlaceholderTileView) && tile.ActiveInHierarchy)
			{
				UiAnalyticsManager.SendTileView(this);
			}

			return previous;
		}

		public void Set(ITileContainer container)
		{
			// Set before the request so that analytics and edit-mode lookups made during the swap
			// see the new container.
			this.RecentData = container;

			try
			{
				TileRecyclingFactory.Instance.RequestTileUpdate(this, container);
			}
			catch (Exception exception)
			{
				// Failures are logged instead of thrown, so one bad container does not abort the
				// list view's reload through GetItem.
				log.Error(exception, $"Failed to get tile: {exception.Message}");
			}
		}

		public void SetSelectable(bool isSelectable)
		{
			this.isSelectable = isSelectable;
			// Also turns off the hover pointer component when the tile is not selectable.
			if (TryGetComponent(out MouseOverPointer pointer))
			{
				pointer.enabled = isSelectable;
			}
			UpdateButton();
		}

		/// <summary>
		/// Propagates selection events to item holder (this view)
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			// for accessibility nav - dont forward enter event if tile is calling its own selection events
			if (!IsTileSelectable)
			{
				Selected?.Invoke();
			}
		}

		public void OnPageReappeared()
		{
			// Re-sends the tile-view event only for items that have received data.
			if (RecentData != null)
			{
				UiAnalyticsManager.SendTileView(this);
			}
		}
	}
}
