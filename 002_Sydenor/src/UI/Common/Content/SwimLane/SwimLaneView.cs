/*
 * Shows a container's tiles as one horizontally scrolling row and links them into the UI
 * navigation graph. Initialize creates the list view and its data source. OnContainerSet applies
 * the lane's presentation style and height, and Populate hands over the loaded tile containers.
 * For its first 500 ms, and while it has no data, the data source serves placeholder tiles, then
 * raises NeedsReload so the view reloads with real items. The tile height derived from the style
 * feeds both the list view's height and the view's own preferred height.
 */
using PeldaRia.Utils.Threading;
using System;
using System.Collections.Generic;
using UnityEngine;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine.Events;
using PeldaRia.Utils;
using Node = Sydenor.UI.Common.Navigation.Node;

namespace Sydenor.UI.Common.Content.SwimLane
{
	public class SwimLaneView : Sydenor.UI.Common.Content.ContainerViews.CompositeDataContainerView<SwimLaneContainer, ITileContainer>
	{
		/// <summary>
		/// Resource path of the texture that masks the floating background image.
		/// </summary>
		private const string BackgroundImageMask = "Images/Design3/Spotlight/bg-image-mask";
		/// <summary>
		/// Amount by which the floating background is shifted left of the list's content edge.
		/// </summary>
		private const float BackgroundLeftOffset = 32f;

		public UIHorizontalListView ListView { get; private set; }
		/// <summary>
		/// Proxies to the data source, which stamps this row index onto every item it hands out.
		/// </summary>
		public override int RowIndex { get => this.ListView.DataSource.RowIndex; set => this.ListView.DataSource.RowIndex = value; }

		private SwimLineDataSource source;
		/// <summary>
		/// Starts at the Medium tile height until OnContainerSet replaces it with the container's
		/// style.
		/// </summary>
		private float tileHeight = GetTileSize(SwimLanePresentationStyle.Medium).y;

		protected UIMaskedCachedRawImageView floatingBackgroundImage;

		protected override void Initialize()
		{
			base.Initialize();

			this.LayoutChildrenMode = UIRect.LayoutChildrenModeType.Width;

			this.ListView = UIRect.Create<UIHorizontalListView>(this.transform, "ListView");
			this.ListView.LeftMargin = this.LeftMargin;
			this.ListView.EnsureVisibleVerticalMargins = new Vector2(40f, 40f);
			this.ListView.EnsureVisibleHorizontalMargins = new Vector2(40f, 40f);

			// Visible tiles are the navigation nodes, so any change in them requires the
			// navigation to be rebuilt.
			this.ListView.OnVisibleItemsChanged.AddListener(() => this.NeedsNavigationUpdate?.Invoke());

			UnityEngine.Object.Destroy(this.ListView.HorizontalScrollBar.gameObject);

			this.ListView.DataSource = this.source = new SwimLineDataSource();
			// NeedsReload can fire from the data source's delayed countdown, which may finish
			// after this view has been destroyed, hence the IsDestroyed guard.
			this.source.NeedsReload += () =>
			{
				if (IsDestroyed())
				{
					return;
				}

				this.ListView.ReloadData();
				this.NeedsNavigationUpdate?.Invoke();
			};

			// Gives the view a height from the default Medium tile height before any container is
			// set.
			SetPreferredHeight();
		}

		protected override void Start()
		{
			base.Start();

			// Passes the parent page's scroll rect to the list view, but only when the enclosing
			// page is a UIScrollView.
			var parentPage = GetParentContentPage() as UIScrollView;
			if (parentPage != null)
			{
				ListView.ParentScrollRectComponent = parentPage.ScrollRectComponent;
			}
		}

		protected override void OnContainerSet(SwimLaneContainer container)
		{
			this.source.SizeType = container.PresentationStyle;
			this.SetTitles(container.MetaData.Title, container.MetaData.Description);

			// Height has to follow the style because the list view is exactly one tile tall.
			tileHeight = GetTileSize(container.PresentationStyle).y;
			SetPreferredHeight();
			this.ListView.ReloadData();
		}

		protected override void Populate(bool loadingMore)
		{
			base.Populate(loadingMore);

			// If this assignment lands inside the data source's initial 500 ms window, it does not
			// trigger a reload itself; the countdown reloads once the window ends.
			this.source.Data = this.CurrentDataContainers;
			this.ListView.ReloadData();

			if (this.ContentContainer.FloatingBackgroundUrl != null)
			{
				SetFloatingBackground(this.ContentContainer.FloatingBackgroundUrl);
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.ListView.Width = this.Width;
			this.ListView.Left = 0f;
			this.ListView.Height = this.tileHeight;
			this.ListView.Top = this.TopMargin;
			this.ListView.LeftMargin = this.LeftMargin;

			// Reloads on every layout pass, so items pick up the new width and margin.
			this.ListView.ReloadData();

			// The error view covers the same rectangle as the list it replaces.
			if (this.errorView != null)
			{
				this.errorView.Position = this.ListView.Position;
				this.errorView.Size = this.ListView.Size;
			}

			this.SetPreferredHeight();
		}

		protected override void OnStateChanged(Sydenor.UI.Common.Content.ContainerViews.DataLoadState newState)
		{
			base.OnStateChanged(newState);

			// In the Error state every visible tile's selectable is made non-interactable; any
			// other state re-enables them.
			var enableItemSelection = newState != Sydenor.UI.Common.Content.ContainerViews.DataLoadState.Error;
			this.ListView.VisibleItems.Select(item => item.SelectableComponent).NotNull().ForEach(x => x.interactable = enableItemSelection);

			NeedsNavigationUpdate?.Invoke();
		}

		/// <summary>
		/// Returns the slot size for one tile: the style's width plus spacing, and the style's
		/// height unchanged. With the default spacing of 24, a tile W wide takes a W + 24 slot,
		/// which TileContainerView's default Margin of 24 subtracts again when it sizes the tile.
		/// Throws for a style with no case here.
		/// </summary>
		public static Vector2 GetTileSize(SwimLanePresentationStyle sizeTypeType, float spacing = 24f)
		{
			Vector2 tileSize;
			switch (sizeTypeType)
			{
				case SwimLanePresentationStyle.Tiny:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.TinyTileSize;
					break;
				case SwimLanePresentationStyle.Small:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.SmallTileSize;
					break;
				case SwimLanePresentationStyle.SmallSquare:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.CollectionTileSize;
					break;
				case SwimLanePresentationStyle.Medium:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.MediumTileSize;
					break;
				case SwimLanePresentationStyle.MediumSquare:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.MediumSquareTileSize;
					break;
				case SwimLanePresentationStyle.Large:
					tileSize = Sydenor.UI.Common.Consts.Measures.Tiles.LargeTileSize;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(sizeTypeType), sizeTypeType, null);
			}

			return new Vector2(tileSize.x + spacing, tileSize.y);
		}

		public override bool HasNodes()
		{
			// Only tiles the list view has actually created count, so an off-screen lane or one
			// with zero items reports no nodes.
			return this.ListView.VisibleItems.Length > 0;
		}

		private List<Node> GetNodes(UINavigation navigation)
		{
			// Registers each visible tile's selectable with the navigation and drops items without
			// one.
			return this.ListView.VisibleItems.Select(item => navigation.Add(item.SelectableComponent)).NotNull().ToList();
		}

		private void SetPreferredHeight()
		{
			// The lane is the top margin, one tile height and a fixed 80 units tall.
			Height = this.TopMargin + tileHeight + 80f;
		}

		public override Node.NavBox GetBorderNodes(UINavigation navigation)
		{
			var navBox = base.GetBorderNodes(navigation);

			// While the error view is active, its button is the lane's single entry point from
			// every direction.
			if (this.errorView != null && this.errorView.Active)
			{
				var node = navigation.Add(this.errorView.ButtonComponent);
				return new Node.NavBox(node, node, node, node, null, null, null, null, navBox);
			}

			List<Node> nodes = GetNodes(navigation);

			if (nodes.Count == 0)
			{
				return navBox;
			}

			// Neighbouring components enter the lane at its first visible tile, whichever side
			// they come from.
			return new Node.NavBox(nodes[0], nodes[0], nodes[0], nodes[0], null, null, null, null, navBox);
		}

		public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
		{
			// The error button can leave left, up or down; it gets no right link.
			if (this.errorView != null && this.errorView.Active)
			{
				navigation.Add(this.errorView.ButtonComponent)
					.Left(surroundings.LeftRect, 0.5f, false, false)
					.Up(surroundings.TopRect, 0.5f, false, false)
					.Down(surroundings.BottomRect, 0.5f, false, false);
				return;
			}

			var nodes = GetNodes(navigation);

			// Chains the tiles left to right. Only the first tile leaves left, to the
			// surroundings, and the last tile gets no right link. Every tile points up and down to
			// the surrounding rects when those exist. With three tiles, A leads left out and right
			// to B, B links both ways with A and C, and C has no right link.
			for (var i = 0; i < nodes.Count; i++)
			{
				if (i == 0)
				{
					nodes[i].Left(surroundings.LeftRect, 0.5f, false, false);
				}
				else
				{
					nodes[i].Left(nodes[i - 1]);
				}

				if (i < nodes.Count - 1)
				{
					nodes[i].Right(nodes[i + 1]);
				}

				if (surroundings.TopRect != null)
				{
					nodes[i].Up(surroundings.TopRect, 0.5f, false, false);
				}

				if (surroundings.BottomRect != null)
				{
					nodes[i].Down(surroundings.BottomRect, 0.5f, false, false);
				}
			}
		}

		public override void OnPageReappeared()
		{
			this.ListView.VisibleItems.OfType<TileContainerView>().ForEach(x => x.OnPageReappeared());
		}

		private void SetFloatingBackground(string url)
		{
			// The image is built only once; later calls just change its Url.
			if (floatingBackgroundImage == null)
			{
				floatingBackgroundImage = UIRect.Create<UIMaskedCachedRawImageView>(this.ListView.transform, "floatingBackgroundImage");
				floatingBackgroundImage.MaskTexture = Resources.Load<Texture2D>(BackgroundImageMask);
				floatingBackgroundImage.FitIn = true;
				// First sibling of the list view, so it draws behind the tiles.
				floatingBackgroundImage.SetAsFirstSibling();
				floatingBackgroundImage.Size = new Vector2(1120, 640);
				floatingBackgroundImage.CenterY = this.ListView.Height * 0.5f;
				// Places the image's left edge 32 units left of the list's left edge: CenterX =
				// 560 - 32 = 528 for the 1120-wide image.
				floatingBackgroundImage.CenterX = floatingBackgroundImage.Width * 0.5f - BackgroundLeftOffset;
				// On scroll the image follows the content. For example, Content.Left = -400 gives
				// CenterX = -400 + 560 - 32 = 128, so the background moves with the tiles.
				this.ListView.OnValueChanged.AddListener(_ => floatingBackgroundImage.CenterX = this.ListView.Content.Left + floatingBackgroundImage.Width * 0.5f - BackgroundLeftOffset);
				NeedsLayoutChildren = true;
			}

			floatingBackgroundImage.Url = url;
		}
	}

	/// <summary>
	/// Feeds tile items to the lane's list view and shows placeholders until real data may be
	/// displayed. Consumers call ReloadData on the list view when NeedsReload fires.
	/// </summary>
	public class SwimLineDataSource : IHorizontalListViewDataSource
	{
		public Action NeedsReload;
		public Action Selected;
		private readonly TimeSpan mockPeriod = TimeSpan.FromMilliseconds(500);
		private IReadOnlyList<ITileContainer> data;
		/// <summary>
		/// Stays true for the first 500 ms after construction. During that window, assigning Data
		/// stays silent and placeholders are shown.
		/// </summary>
		private bool mockTimeout = true;

		public SwimLanePresentationStyle SizeType { get; set; }
		/// <summary>
		/// Five placeholders while no data has arrived. Once Data is set, one placeholder stands in
		/// during the initial window or when the list is empty.
		/// </summary>
		private int PlaceholderTilesCount => Data != null ? 1 : 5;

		public IReadOnlyList<ITileContainer> Data
		{
			get => data;
			set
			{
				data = value;
				if (!this.mockTimeout)
				{
					this.NeedsReload?.Invoke();
				}
			}
		}

		public int RowIndex { get; set; }
		/// <summary>
		/// For example, if three items are set at 200 ms, this returns true until 500 ms, so the
		/// count is 1. After that the countdown raises NeedsReload and the count becomes 3.
		/// </summary>
		private bool Mock => this.mockTimeout || this.Data == null || this.Data.Count == 0;

		public SwimLineDataSource()
		{
			// The countdown runs in the background; the constructor does not wait for it.
			this.StartInitialMockCountdown().AsyncCall();
		}

		private async System.Threading.Tasks.Task StartInitialMockCountdown()
		{
			await System.Threading.Tasks.Task.Delay(this.mockPeriod);
			this.mockTimeout = false;

			if (this.Data != null)
			{
				this.NeedsReload?.Invoke();
			}
		}

		public UIListViewItem GetItem(UIHorizontalListView listView, int index)
		{
			// Every tile shares one recycle id, so items from any style or data come from a single
			// pool.
			const string title = "unified";

			var item = (TileContainerView) listView.GetRecycledItem(title);

			if (item == null)
			{
				item = UIRect.Create<TileContainerView>(listView.transform);
				item.RecycleId = title;
				// Only newly created items are wired, because recycled items keep this handler.
				item.Selected = () => this.Selected?.Invoke();
			}

			item.ColumnIndex = index;
			item.RowIndex = this.RowIndex;

			// In mock mode the item gets no data. A freshly created item then gets a placeholder
			// tile from its own Start.
			if (!Mock)
			{
				item.Set(Data[index]);
			}

			return item;
		}

		public float GetItemWidth(UIHorizontalListView listView, int index)
		{
			// A container with its own width overrides the style's slot width, but only once real
			// data is shown.
			if (!Mock && Data[index] is ICustomWidthTileContainer customWidthContainer)
			{
				return customWidthContainer.TileWidth;
			}

			return SwimLaneView.GetTileSize(SizeType).x;
		}

		public int GetItemCount(UIHorizontalListView listView)
		{
			return this.Mock ? PlaceholderTilesCount : Data.Count;
		}
	}
}
