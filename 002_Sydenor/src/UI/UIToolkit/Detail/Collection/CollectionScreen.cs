/*
 * Shows a collection of tiles in a UI Toolkit screen, switching between loading, error and content
 * panels. LoadViews binds the elements and wires the buttons; SetAddress sets up analytics and
 * asks the controller to load content, and the public OnLoaded, OnLoadedMore and ShowError methods
 * then fill or replace the view from the controller's TileModels and metadata. Tiles marked during
 * edit mode collect in itemsToRemove and are handed to controller.RemoveTiles whenever edit mode
 * is switched off. When the address carries a WorkoutSelectionId, tile clicks pick a route for a
 * workout or open a nested collection instead. Scrolling near the end requests more tiles, and
 * SetUpNavigation builds a different focus layout for each panel state.
 */
using PeldaRia.Utils.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Detail.Components;
using Sydenor.UI.Workout.Command;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using Debug = UnityEngine.Debug;
using Resources = UnityEngine.Resources;
using static Sydenor.UI.UIToolkit.Common.UitkNavigationExtensions;

namespace Sydenor.UI.UIToolkit.Detail.Collection
{
	public class CollectionScreen : UitkScreen, IAddressableScreen, IScaling<DashboardScaling>
	{
		public override string AnalyticName => analyticName;
		protected override bool ApplySafeLeftOffset => true;

		private CollectionScreenController controller;

		private Common.Elements.Dashboard.ContentMenu contentMenu;
		private Common.Elements.Dashboard.Status.StatusBar statusBar;
		
		private VisualElement error;
		private Button tryAgainButton;

		private VisualElement loading;

		private RemoteImage backgroundImage;

		private VisualElement content;
		private Label title;
		private DetailDescription description;
		
		private VisualElement editButtons;
		private Button startEditButton;
		private Button finishEditButton;

		private Button syncButton;
		
		private VisualTreeAsset actionButtonTemplate;
		
		private VisualElement resultsBar;
		private Label resultsCountLabel;
		private Button sortButton;
		
		private LazyTileGrid results;
		
		private VisualElement collectionControlButtonsBar;

		/// <summary>
		/// Placeholder analytic name, kept until SetAddress replaces it with the address's analytic
		/// path.
		/// </summary>
		private string analyticName = "CollectionScreen-empty";
		
		private bool editModeActive;
		/// <summary>
		/// View models marked for deletion while editing. Each switch out of edit mode, including
		/// those inside ShowLoading, ShowError and OnLoaded, passes them to controller.RemoveTiles
		/// and empties the list.
		/// </summary>
		private readonly List<BaseTileViewModel> itemsToRemove = new();

		private IViewAnalyticDataFactory viewAnalyticDataFactory;

		public IScreenAddress Address { get; private set; }

		protected override UitkScreenController CreateController()
		{
			// Keeps the added component in the field so the rest of the screen can reach the
			// controller.
			return controller = gameObject.AddComponent<CollectionScreenController>();
		}

		public override void OnEscape()
		{
			Close();
		}

		protected override void Awake()
		{
			base.Awake();
			viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
		}

		protected override void LoadViews()
			{
			base.LoadViews();
			
			contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
			statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));
			
			error = root.AssertQ(null, "dynamic-error-view");
			tryAgainButton = error.AssertQ<Button>(null);
			loading = root.AssertQ(null, "dynamic-loading");
			
			backgroundImage = root.AssertQ<RemoteImage>("RemoteImage");
			
			content = root.AssertQ(null, "dynamic-content");
			
			var scrollView = root.AssertQ<ScrollView>("ContentScrollView");
			
			var header = root.AssertQ("Header");
			title = header.AssertQ<Label>("Title");
			description = new DetailDescription(header.AssertQ("Description"));
			collectionControlButtonsBar = header.AssertQ("CollectionControlsButtons");
			
			var actionButtons = header.AssertQ("Buttons");
			editButtons = actionButtons.AssertQ("EditButtons");
			startEditButton = editButtons.AssertQ<Button>("StartEdit");
			finishEditButton = editButtons.AssertQ<Button>("FinishEdit");
			syncButton = actionButtons.AssertQ<Button>("Sync");
			
			// The button template comes from the first child already in the control bar. It must
			// be taken here, before RefreshCollectionControlButtons clears the bar, and the layout
			// must contain at least one child or the indexer fails.
			actionButtonTemplate = collectionControlButtonsBar[0].GetTemplate();

			resultsBar = root.AssertQ("ResultsBar");
			resultsCountLabel = resultsBar.AssertQ<Label>("ResultsCount");
			sortButton = resultsBar.AssertQ<Button>("SortButton");
			
			results = root.AssertQ<LazyTileGrid>("Results");
			// The grid watches the outer scroll view for lazy loading and reports loaded and
			// clicked tiles back through the two callbacks below.
			results.RelativeRoot = root;
			results.ScrollViewToObserve = scrollView;
			results.OnTileLoaded = OnTileLoaded;
			results.OnTileClicked = OnTileClicked;

			new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), scrollView);
			// Every change of the vertical scroll value re-checks whether the end is close enough
			// to load more.
			scrollView.verticalScroller.valueChanged += _ => OnScroll(scrollView);
			
			sortButton.Clicked(controller.OpenSortPanel, "sort");
			startEditButton.Clicked(() => ToggleEditMode(true), "startedit");
			finishEditButton.Clicked(() => ToggleEditMode(false), "finishedit");
			syncButton.AsyncClicked(controller.ExternalSync, "syncexternal");
			// Retry puts the screen back into the loading state before reloading, which also
			// rebuilds navigation for that state.
			tryAgainButton.Clicked(() =>
			{
				ShowLoading();
				controller.LoadContent();
			});

			// The screen starts in the loading state until content or an error arrives.
			ShowLoading();
		}
		
		public void SetAddress(IScreenAddress address)
		{
			Address = address;
			// Analytics data is derived from the address, and the screen's analytic name follows
			// its path.
			ScreenAnalytics = viewAnalyticDataFactory.ScreenAnalyticsData(address);
			analyticName = ScreenAnalytics.AnalyticPath;

			ShowLoading();
			controller.LoadContent();
		}

		public void OnLoaded()
		{
			// fill button bar with control buttons, show bar if there are any
			RefreshCollectionControlButtons();
			// `?.Any() == true` turns a null control list into false, so the bar shows only for a
			// non-empty list.
			collectionControlButtonsBar.SetDisplay(controller.CollectionMetaData.CollectionControls?.Any() == true);
			
			SetBackground(controller.MetaData?.Background);

			title.text = controller.MetaData?.Title.ToUpper();
			description.SetText(controller.MetaData?.Description);
			
			// Old tiles are dropped before edit mode is turned off, and that turn-off also sends
			// any pending removals to the controller.
			results.Clear();
			ToggleEditMode(false);

			syncButton.SetDisplay(controller.CollectionMetaData.IsExternal);
			// Exactly one tile uses the single-result text. Any other count, including 0, uses the
			// numbered text, for example "3" for three tiles.
			resultsCountLabel.text = controller.TileModels.Count == 1 ? I18n.Get("SortingBarViewSingleResultLabel") : 
				I18n.Get("SortingBarViewNumberOfResultsLabel", controller.TileModels.Count);
			// Editing is offered only with at least one tile, an editable collection and no
			// workout selection. An address that is not a CollectionDetailScreenAddress yields
			// null here and so still allows editing.
			editButtons.SetDisplay(controller.TileModels.Count > 0 && controller.CollectionMetaData.IsEditable && (Address as CollectionDetailScreenAddress)?.WorkoutSelectionId == null);
			// The sort bar needs both tiles and sort options.
			resultsBar.SetDisplay(controller.TileModels.Count > 0 && controller.CollectionMetaData.SortOptions != null);
			results.TileSize = TileSizeTypeExtensions.FromSwimlaneType(controller.CollectionMetaData.TileStyle);
			results.SetData(controller.TileModels);

			ShowContent();
		}

		/// <summary>
		/// Only the new models are appended, but the label counts the controller's full list. For
		/// example, 20 shown plus 10 added reads as 30.
		/// </summary>
		public void OnLoadedMore(List<BaseTileViewModel> addedModels)
		{
			resultsCountLabel.text = controller.TileModels.Count == 1 ? I18n.Get("SortingBarViewSingleResultLabel") : 
				I18n.Get("SortingBarViewNumberOfResultsLabel", controller.TileModels.Count);
			results.AddData(addedModels);
			
			ShowContent();
		}
		
		public void OnSortUpdated(SortSettings newSortSettings)
		{
			// The default sort shows the plain label. Any other sort appends ": " and the key's
			// text.
			sortButton.text = newSortSettings.IsDefault ? I18n.Get("SortButton") : 
				I18n.Get("SortButton") + ": " + SortSettingsOptions.GetSortKeyText(newSortSettings.SortKey);
		}

		private void SetBackground(BackgroundImageViewModel background)
		{
			// A null background or an empty path hides the image and resets it to its default.
			if (string.IsNullOrEmpty(background?.ResourcePath))
			{
				backgroundImage.ResetToDefault();
				backgroundImage.SetDisplay(false);
				return;
			}

			backgroundImage.SetDisplay(true);
			// Dynamic backgrounds load remotely by path with the configured blur. Other types load
			// a Texture2D from Resources, and a missing texture hides the image and logs a
			// warning.
			if (background.Type == BackgroundImageViewModel.BackgroundType.Dynamic)
			{
				backgroundImage.Blurred = background.Blurred;
				backgroundImage.SetImageSource(background.ResourcePath);
			}
			else
			{
				var backgroundTexture = Resources.Load<Texture2D>(background.ResourcePath);
				backgroundImage.SetImageSource(null, backgroundTexture);
				if (backgroundTexture == null)
				{
					backgroundImage.SetDisplay(false);
					Log.Warn("CollectionScreen can't find local background image at {Path}", background.ResourcePath);
				}
			}
		}

		/// <summary>
		/// Leaves edit mode, which flushes pending removals, then shows only the error panel.
		/// ReScan follows each visibility change because SetUpNavigation chooses its layout from
		/// which panel is displayed.
		/// </summary>
		public void ShowError()
		{
			ToggleEditMode(false);
			content.SetDisplay(false);
			error.SetDisplay(true);
			loading.SetDisplay(false);
			backgroundImage.SetDisplay(false);
			
			ReScan();
		}

		private void RefreshCollectionControlButtons()
		{						
			// Clearing first keeps repeated OnLoaded calls from duplicating buttons.
			collectionControlButtonsBar.Clear();

			if (controller.CollectionMetaData.CollectionControls == null)
				return;
			
			foreach (var control in controller.CollectionMetaData.CollectionControls)
			{
				var icon = Resources.Load<Sprite>(GetButtonIcon(control.IsDeeplink));
  				var controlButton = new CollectionControlButton(actionButtonTemplate.CloneTree(), control.ActionTitle, icon);
				

				// Each click runs the control's Process asynchronously. The lambda captures the
				// current loop variable, so every button triggers its own control.
				controlButton.ControlButton.Clicked(() => control.Process().AsyncCall());
				collectionControlButtonsBar.Add(controlButton.ControlButton);
			}
						
		}

		/// <summary>
		/// Non-deeplink controls get the new-window icon, and deeplinks get the chevron.
		/// </summary>
		public string GetButtonIcon(bool isDeepLink)
		{
			if (isDeepLink == false)
				return "Images/Design3/MainScreen/ContentMenu/icon-new-window";
			
			return "Images/Design3/Tiles/icon-chevron-right";
		}

		private void ShowLoading()
		{
			ToggleEditMode(false);
			content.SetDisplay(false);
			error.SetDisplay(false);
			loading.SetDisplay(true);
			backgroundImage.SetDisplay(false);
			
			ReScan();
		}
		
		private void ShowContent()
		{
			content.SetDisplay(true);
			error.SetDisplay(false);
			loading.SetDisplay(false);
			backgroundImage.SetDisplay(true);
			ReScan();
			
			// Focus refresh is deferred by 10 ms through the content element's scheduler instead
			// of running right after ReScan.
			content.schedule.Execute(() => navigation.RefreshOrFocusDefault()).ExecuteLater(10);
		}
		
		/// <summary>
		/// Switches start/finish buttons and moves focus to the visible one if the hidden one held
		/// it. Entering edit mode overlays every loaded tile. Leaving removes the overlays and
		/// commits the marked removals.
		/// </summary>
		private void ToggleEditMode(bool on)
		{
			editModeActive = on;

			startEditButton.SetDisplay(!on);
			finishEditButton.SetDisplay(on);
			if (on && startEditButton.IsFocused())
				navigation.Focus(finishEditButton);
			if (!on && finishEditButton.IsFocused())
				navigation.Focus(startEditButton);

			results.LoadedTiles.ForEach(t => t.SetCollectionEditMode(on));
			
			if(on)
				foreach (var tile in results.LoadedTiles)
				{
					var overlay = UitkTileAssets.GetCollectionEditOverlay().Instantiate();
					overlay.DeactivateChildrenPicking(true);
					overlay.AddToClassList("edit-overlay");
					overlay.StretchToParentSize();
					// On entry nothing is marked, which matches itemsToRemove being emptied on
					// every exit.
					overlay.AssertQ("Background").RemoveFromClassList("removed");
					// Route tiles that show video info get the delete-mode style.
					overlay.AssertQ("Background").EnableInClassList("delete-mode", tile is RouteTile routeTile && routeTile.ShowsVideoInfo);
					tile.Root.parent.Add(overlay);
				}
			else
			{
				foreach (var tile in results.LoadedTiles)
				{
					// Finds the overlay by its class in the tile's parent. A tile without one is
					// skipped.
					var overlay = tile.Root.parent.Q(null, "edit-overlay");
					overlay?.RemoveFromHierarchy();
				}
				
				controller.RemoveTiles(itemsToRemove);
				itemsToRemove.Clear();
			}
		}
		
		/// <summary>
		/// Tiles that load lazily during edit mode get the same overlay. Here "removed" reflects
		/// existing marks, so a marked tile scrolled back into view stays marked.
		/// </summary>
		private void OnTileLoaded(Tile tile, BaseTileViewModel vm)
		{
			if (!editModeActive)
				return;
			
			tile.SetCollectionEditMode(true);
			var overlay = UitkTileAssets.GetCollectionEditOverlay().Instantiate();
			overlay.DeactivateChildrenPicking(true);
			overlay.AddToClassList("edit-overlay");
			overlay.StretchToParentSize();
			overlay.AssertQ("Background").EnableInClassList("removed", itemsToRemove.Contains(vm));
			overlay.AssertQ("Background").EnableInClassList("delete-mode", tile is RouteTile routeTile && routeTile.ShowsVideoInfo);
			tile.Root.parent.Add(overlay);
		}
		
		/// <summary>
		/// Returns true when the click is consumed here and false otherwise.
		/// </summary>
		private bool OnTileClicked(Tile tile, BaseTileViewModel vm)
		{
			if (editModeActive)
			{
				var editOverlay = tile.Root.parent.Q(null, "edit-overlay");
				// A click toggles the mark: the first marks, the second unmarks. Nothing is
				// deleted until edit mode ends.
				if(!itemsToRemove.Contains(vm))
				{
					itemsToRemove.Add(vm);
					editOverlay.AssertQ("Background").AddToClassList("removed");
				}
				else
				{
					itemsToRemove.Remove(vm);
					editOverlay.AssertQ("Background").RemoveFromClassList("removed");
				}
				return true;
			}
			
			// During workout selection a route tile selects that route, and a collection tile
			// drills deeper while keeping the same selection id.
			var address = Address as CollectionDetailScreenAddress;
			if (address?.WorkoutSelectionId != null)
			{
				if (tile is RouteTile)
				{
					var workoutSelectionId = address.WorkoutSelectionId;
					var routeId = (vm as RouteTileViewModel).RouteId;

					var command = new SelectRouteForWorkoutCommand(workoutSelectionId, routeId);
					UIController.Instance.AppCommandDispatcher.Dispatch(command);

					// After dispatching the selection, the screen looks for a search,
					// workout-route or collection screen, or a route detail screen, to return to.
					// If none is found, only this screen is popped.
					var routeSelectionScreen = Screens.GetScreen(s =>
					{
						if (s is IAddressableScreen addressableScreen && addressableScreen.Address?.ScreenType is ScreenType.SearchRoutesScreen or ScreenType.WorkoutSelectRouteScreen or ScreenType.CollectionDetailScreen)
							return true;
						
						if (s is DetailContentScreen detailScreen && detailScreen.Address?.ScreenType is ScreenType.RouteDetailScreen)
							return true;
						
						return false;
					});

					if (routeSelectionScreen != null)
						Screens.PopTo(routeSelectionScreen);
					else
						Screens.Pop(this);
					return true;
				}

				if (tile is RouteCollectionTile)
				{
					var slug = (vm as RouteCollectionTileViewModel)?.Slug;
					var routeSource = "Route";
					var workoutSelectionId = address.WorkoutSelectionId;
					// The nested collection gets route source "Route" and the same
					// WorkoutSelectionId so its clicks continue the selection flow.
					Screens.Push(new CollectionDetailScreenAddress(slug, routeSource, workoutSelectionId: workoutSelectionId));
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Builds one of three focus layouts: menu and status bar while loading, plus the retry
		/// button on error, or the full header, sort bar and tile grid when content is shown.
		/// </summary>
		protected override void SetUpNavigation(UitkNavigation navigation)
		{
			if (loading.GetDisplay())
			{
				statusBar.NestedNavigation(navigation, left: contentMenu.Root);
				contentMenu.NestedNavigation(navigation, right: statusBar);
				navigation.Default = contentMenu;
				return;
			}

			if (error.GetDisplay())
			{
				statusBar.NestedNavigation(navigation, left: contentMenu.Root, down: tryAgainButton);
				contentMenu.NestedNavigation(navigation, right: OneOf(statusBar, tryAgainButton));
				tryAgainButton.Navigation(navigation).Up(statusBar.Root).Left(contentMenu.Root);
				navigation.Default = tryAgainButton;
				return;
			}

			statusBar.NestedNavigation(navigation, left: contentMenu.Root, down: content);
			contentMenu.NestedNavigation(navigation, right: OneOf(statusBar, content));
			
			description.Root.Navigation(navigation)
				.Down(editButtons, syncButton, results)
				.Up(statusBar)
				.Left(contentMenu)
				.Right(sortButton);
			
			startEditButton.Navigation(navigation)
				.Down(sortButton, results)
				.Up(description, statusBar)
				.Left(contentMenu)
				.Right(sortButton);
			
			finishEditButton.Navigation(navigation)
				.Down(sortButton, results)
				.Up(description, statusBar)
				.Left(contentMenu)
				.Right(sortButton);
			
			syncButton.Navigation(navigation)
				.Down(sortButton, results)
				.Up(description, statusBar)
				.Left(contentMenu)
				.Right(sortButton);
			
			foreach (var child in collectionControlButtonsBar.Children())
				child.Navigation(navigation)
				.Down(sortButton, results)
				.Up(description, statusBar)
				.Left(contentMenu)
				.Right(sortButton);
			
			sortButton.Navigation(navigation)
				.Left(editButtons, syncButton, description, contentMenu)
				.Up(editButtons, syncButton, description, statusBar, collectionControlButtonsBar)
				.Down(results);

			// Every current tile element gets its neighbours. Up falls back through the sort and
			// header buttons to the description and status bar.
			foreach (var tileVe in results.Children().ToList())
				tileVe.Navigation(navigation)
					.Down(results)
					.Up(results, OneOf(sortButton, editButtons, syncButton, collectionControlButtonsBar), description, statusBar)
					.Right(results)
					.Left(results, contentMenu);
			
			navigation.Default = new UitkNavigation.NavTarget(results, contentMenu.Root);
		}

		private void OnScroll(ScrollView scrollView)
		{
			// Remaining distance equals content height minus viewport height minus offset. For
			// example, 3000 − 800 − 2100 = 100, which is under 150, so more tiles are requested,
			// but only once more than five tiles exist.
			if (scrollView.contentContainer.contentRect.height - scrollView.contentRect.height - scrollView.scrollOffset.y
			    < 150f && results.childCount > 5)
				controller.LoadMore();
		}
	}
}
