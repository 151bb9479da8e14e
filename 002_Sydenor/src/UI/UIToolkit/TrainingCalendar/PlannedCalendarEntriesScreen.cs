/*
 * Shows planned training-calendar entries as a list of focusable tiles in an overlay screen. Init
 * empties the content container and builds one tile for each route or workout view model, skipping
 * entries of any other type, then calls ReScan. SetUpNavigation links the close button and the
 * tiles collected in the tiles list. Layout changes re-check the root height and toggle the
 * compact and ultracompact style classes on the header, close button and scroll view.
 */
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.TrainingCalendar.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.TrainingCalendar
{
    public class PlannedCalendarEntriesScreen : UitkScreen, IScaling<DashboardScaling>, IScaling
    {
        /// <summary>
        /// Template instantiated once for each route entry in Init; it must be assigned in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private VisualTreeAsset routeTileTemplate = null!;
        
        /// <summary>
        /// Template instantiated once for each workout entry in Init.
        /// </summary>
        [SerializeField]
        private VisualTreeAsset workoutTileTemplate = null!;
        
        private const string ItemTileClass = "itemTile";
        private const string CustomCursorClass = "custom-cursor--pointer";
        /// <summary>
        /// Below this root height in pixels the compact class is applied, e.g. a height of 800
        /// gives compact but not ultracompact.
        /// </summary>
        private const float CompactHeightThreshold = 920f;
        private const string CompactClassName = "compact";
        
        /// <summary>
        /// Below this height both classes apply, e.g. 600 is under both 920 and 650.
        /// </summary>
        private const float UltraCompactHeightThreshold = 650F;
        private const string UltraCompactClassName = "ultracompact";

        private Button closeButton = null!;
        private VisualElement contentContainer = null!;
        private Label titleLabel = null!;
        private Label descriptionLabel = null!;
        private VisualElement trainingTilesScrollView = null!;

        /// <summary>
        /// Tiles built by Init, kept so that SetUpNavigation can link each one.
        /// </summary>
        private readonly List<Tile> tiles = new();

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }
        
        protected override void LoadViews()
        {
            base.LoadViews();
            
            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.Clicked(Close);
            contentContainer = root.AssertQ<VisualElement>("ContentContainer");
            titleLabel = root.AssertQ<Label>("HeaderTitleLabel");
            descriptionLabel = root.AssertQ<Label>("HeaderDescriptionLabel");
            trainingTilesScrollView = root.AssertQ("TrainingTilesScrollView");
            
            // Layout can change after the first pass (window resize, content change), so every
            // geometry change re-runs the class check.
            root.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            // Also queued on the scheduler, because the root may not be laid out yet;
            // TryAdjustMargins returns early in that case and the geometry callback covers the
            // later layout.
            root.schedule.Execute(TryAdjustMargins);
        }

        public void Init(TrainingCalendarPlannedEntriesViewModel viewModel)
        {
            contentContainer.Clear();
            
            // Entries matching neither tile view-model type produce no tile.
            foreach (var plannedEntry in viewModel.PlannedEntries)
            {
                switch (plannedEntry)
                {
                    case RouteTileViewModel routeTileVm:
                        // The view is added to the container before the tile is built, so the tile
                        // wraps an element that is already in the tree.
                        var routeTileView = routeTileTemplate.Instantiate();
                        contentContainer.Add(routeTileView);

                        var routeTile = new RouteTile(routeTileView, routeTileVm);
                        
                        SetupTile(routeTile);
                        break;
                    
                    case WorkoutTileViewModel workoutTileVm:
                        var workoutTileView = workoutTileTemplate.Instantiate();
                        contentContainer.Add(workoutTileView);

                        var workoutTile = new WorkoutTile(workoutTileView, workoutTileVm);
                        
                        SetupTile(workoutTile);
                        break;
                }
            }
            
            ReScan();
        }

        private void SetupTile(Tile tile)
        {
            tile.Root.AddToClassList(ItemTileClass);
            tile.Root.AddToClassList(CustomCursorClass);
            // Position picking lets the tile receive pointer events, and focusable lets it take
            // focus during navigation.
            tile.Root.pickingMode = PickingMode.Position;
            tile.Root.focusable = true;
            
            tiles.Add(tile);
        }

        #region Navigation

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = closeButton;

            // With no tiles, the close button stays the default and gets no up/down links.
            if (tiles.Count == 0)
            {
                return;
            }
            
            closeButton.Navigation(navigationToSet)
                .Up(contentContainer, default)
                .Down(contentContainer, default);

            // Every tile leads up and down to the close button and left and right to the content
            // container.
            foreach (var tile in tiles)
            {
                tile.Root
                    .Navigation(navigationToSet)
                    .Up(closeButton)
                    .Down(closeButton)
                    .Left(contentContainer)
                    .Right(contentContainer);
            }
        }

        #endregion

        #region Responsive margins

        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            TryAdjustMargins();
        }

        private void TryAdjustMargins()
        {
            // Before layout the height is not valid, so no classes are changed.
            if (!root.IsLayouted())
            {
                return;
            }

            float currentHeight = root.layout.height;

            bool isCompact = currentHeight < CompactHeightThreshold;
            bool isUltraCompact = currentHeight < UltraCompactHeightThreshold;
            
            titleLabel.EnableInClassList(CompactClassName, isCompact);
            titleLabel.EnableInClassList(UltraCompactClassName, isUltraCompact);
            // The description label only takes the compact class, never ultracompact.
            descriptionLabel.EnableInClassList(CompactClassName, isCompact);
            closeButton.EnableInClassList(CompactClassName, isCompact);
            closeButton.EnableInClassList(UltraCompactClassName, isUltraCompact);
            
            trainingTilesScrollView.EnableInClassList(CompactClassName, isCompact);
            trainingTilesScrollView.EnableInClassList(UltraCompactClassName, isUltraCompact);
        }

        #endregion
    }
}
