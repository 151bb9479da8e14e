/*
 * Collection detail screen that adds a title, a description, start-edit, finish-edit and
 * external-sync buttons, and a sorting bar above the base grid. OnAddressChanged checks the screen
 * type and starts the controller's load. The controller calls Populate, which shows or hides these
 * widgets from the collection metadata and the current edit state. LayoutChildren stacks them
 * under the status bar before the grid. UpdateNavigation links whichever are visible into the
 * focus graph. StartEditMode and EndEditMode switch the grid in and out of selection through the
 * controller.
 */
using Sydenor.Backend.Translation;
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Sort;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Content.ContainerViews.Collections.Widgets;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.ContainerViews.Collections
{
    public class CollectionDetailScreen : BaseCollectionDetailScreen
    {
        /// <summary>
        /// This cast holds because CreateController below attaches a CollectionDetailController.
        /// </summary>
        CollectionDetailController Controller => controller as CollectionDetailController;

        private UILabel titleLabel;
        private SubtitleWidget descriptionWidget;
        private SimpleButton startEditButton;
        private SimpleButton finishEditButton;
        private SimpleButton externalSyncButton;
        private SortingBarView sortingBarView;

        /// <summary>
        /// This flag is kept so that a Populate during editing keeps the finish button in place of
        /// the start button.
        /// </summary>
        private bool isEditing = false;

        protected override BaseCollectionDetailController CreateController() =>
            AddComponent<CollectionDetailController>();

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Design3.Create(ContentTransform, "titleLabel", LabelStyles.Display96);
            // Hidden until the first Populate fills it.
            titleLabel.Active = false;

            descriptionWidget = UIRect.Create<SubtitleWidget>(ContentTransform, "descriptionWidget");

            startEditButton = ButtonFactory.Design3.Create(ContentTransform, "startEditButton",
                ButtonStyles.Secondary.Large, I18n.Get("CollectionDetailStartEditingButton"),
                onClick: StartEditMode);
            startEditButton.Active = false;

            finishEditButton = ButtonFactory.Design3.Create(ContentTransform, "finishEditButton",
                ButtonStyles.Accent.Large, I18n.Get("CollectionDetailFinishEditingButton"),
                onClick: EndEditMode);
            finishEditButton.Active = false;
            
            externalSyncButton = ButtonFactory.Design3.Create(ContentTransform, "externalSyncButton",
                ButtonStyles.Tertiary.Large, I18n.Get("SyncContentButton"),
                UnityEngine.Resources.Load<UnityEngine.Sprite>("Images/Design3/Collections/icon-refresh"),
                asyncAction: Controller.ExternalSync);
            externalSyncButton.Active = false;

            sortingBarView = UIRect.Create<SortingBarView>(ContentTransform, "sortingBarView");
            // An applied sort goes to the controller, which reloads unless the sort is unchanged.
            sortingBarView.OnSortApply += Controller.ApplySortSettings;
            sortingBarView.Active = false;
        }

        protected override void OnAddressChanged()
        {
            base.OnAddressChanged();

            // Only CollectionDetailScreen and SwimLaneDetailScreen addresses are accepted. Any
            // other address throws before loading begins.
            if (Address is not { ScreenType: ScreenType.CollectionDetailScreen } &&
                Address is not { ScreenType: ScreenType.SwimLaneDetailScreen })
                throw new Exception(
                    $"Address {Address} is not IScreenAddress of type {ScreenType.CollectionDetailScreen} or {ScreenType.SwimLaneDetailScreen}");

            // Every accepted address change restarts loading from scratch.
            controller.InitLoader(Address);
        }

        public void Populate(CollectionDetailContainer collection, bool loadedMore)
        {
            // The base clears the grid unless loadedMore is set, then hides the overlays and shows
            // the grid.
            base.Populate(collection, loadedMore);

            titleLabel.Active = true;
            titleLabel.Text = collection.CollectionMetaData.Title;
            descriptionWidget.Text = collection.CollectionMetaData.Description;
            gridView.UpdateDataCount();

            if (isEditing)
            {
                startEditButton.Active = false;
                // The edit buttons appear only for a non-empty editable collection. While editing,
                // the finish button takes the start button's place.
                finishEditButton.Active = !collection.IsEmpty && collection.CollectionMetaData.IsEditable;
            }
            else
            {
                startEditButton.Active = !collection.IsEmpty && collection.CollectionMetaData.IsEditable;
                finishEditButton.Active = false;
            }

            if (collection.CollectionMetaData.SortOptions == null)
            {
                sortingBarView.Active = false;
            }
            else
            {
                sortingBarView.Active = true;                
                // The count shown is the number of containers loaded so far, not a total.
                sortingBarView.Set(collection.Containers.Count, Controller.SortState);
            }

            if (Controller.MetaData.IsExternal)
            {
                // Within this file the sync button is only ever switched on, after starting hidden
                // in Initialize.
                externalSyncButton.Active = true;
            }

            NeedsLayoutChildren = true;
            NeedsNavigationUpdate = true;
        }

        public void TryUpdateSortingBar(SortSettings sort)
        {
            if (!sortingBarView.Active)
                return;
            
            sortingBarView.UpdateSortText(sort);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is trimmed to a width of 840, and its height is capped at twice the
            // trimmed height. For example, a trimmed height of 60 allows at most 120.
            titleLabel.TrimSize(840f);
            titleLabel.Height = UnityEngine.Mathf.Min(titleLabel.GetTrimmedSize().y * 2f, titleLabel.Height);
            titleLabel.Top = statusBarView.Bottom + 32f;
            titleLabel.Left = LeftMargin;

            descriptionWidget.Active = string.IsNullOrEmpty(descriptionWidget.Text) == false;
            descriptionWidget.Left = LeftMargin;
            descriptionWidget.Top = titleLabel.Bottom + 24f;

            startEditButton.SetPreferredSize();
            startEditButton.Left = LeftMargin;
            startEditButton.Top = descriptionWidget.Active ? descriptionWidget.Bottom + 24f : titleLabel.Bottom + 24f;

            // All three option buttons share one position. Only the first active one, in the order
            // start, finish, sync, becomes optionButton.
            finishEditButton.SetPreferredSize();
            finishEditButton.Left = startEditButton.Left;
            finishEditButton.Top = startEditButton.Top;

            externalSyncButton.SetPreferredSize();
            externalSyncButton.Left = startEditButton.Left;
            externalSyncButton.Top = startEditButton.Top;

            var optionButton = (startEditButton.Active)
                ? startEditButton
                : ((finishEditButton.Active)
                    ? finishEditButton
                    : ((externalSyncButton.Active)
                        ? externalSyncButton
                        : null)
                );

            sortingBarView.Width = HorizontalSpace;
            sortingBarView.Left = LeftMargin;
            // The sorting bar sits 72 below the lowest present element: the option button, the
            // description, or else the title.
            sortingBarView.Top = optionButton != null
                ? optionButton.Bottom + 72f
                : (descriptionWidget.Active
                    ? descriptionWidget.Bottom + 72f
                    : titleLabel.Bottom + 72f);

            // The grid goes 24 below an active sorting bar, otherwise 72 below the same anchor.
            // For example, with only a title whose bottom is 300, the grid top is 372.
            gridView.Top = sortingBarView.Active
                ? sortingBarView.Bottom + 24
                : (optionButton != null
                    ? optionButton.Bottom + 72f
                    : (descriptionWidget.Active
                        ? descriptionWidget.Bottom + 72f
                        : titleLabel.Bottom + 72f));
            // Unlike the base layout, the content height here always follows gridView.Bottom.
            scrollView.Content.Height = gridView.Bottom;
        }

        public override void UpdateNavigation()
        {
            if (navigation == null || !navigation.enabled)
                return;

            navigation.Clear();

            var (contentMenuFirst, contentMenu) = ContentMenuView.GetBorderNodes(navigation);
            var statusBarBox = statusBarView.GetBorderNodes(navigation);
            var gridViewBox = gridView.Active ? gridView.GetBorderNodes(navigation) : null;

            // Each optional control gets a node. The code below treats a node as possibly null and
            // falls through to the next control.
            var descriptionButtonNode = navigation.Add(descriptionWidget.ButtonActive ? descriptionWidget.ButtonComponent : null);
            var filterButtonNode = navigation.Add(sortingBarView.Active ? sortingBarView.SortingButton.ButtonComponent : null);
            var editButtonNode =
                navigation.Add(startEditButton.Active
                    ? startEditButton.ButtonComponent
                    : (finishEditButton.Active
                        ? finishEditButton.ButtonComponent
                        : (externalSyncButton.Active
                            ? externalSyncButton.ButtonComponent
                            : null)
                    )
                );
            var errorRetryButtonNode = navigation.Add(ErrorViewRetryButton);

            // To the right of the content menu, focus prefers the retry button, then the
            // description, the edit button and the grid.
            ContentMenuView.Navigation(navigation, statusBarBox.Left,
                errorRetryButtonNode ?? descriptionButtonNode ?? editButtonNode ?? gridViewBox?.Left,
                gridViewBox?.LeftList);

            // Below the status bar, focus uses the same order, with the filter button before the
            // grid.
            statusBarView.Navigation(navigation, contentMenuFirst, null,
                errorRetryButtonNode ??
                descriptionButtonNode ?? editButtonNode ?? filterButtonNode ?? gridViewBox?.Left);

            if (gridView.Active)
                gridView.Navigation(navigation,
                    new Node.NavBox(null, null, null, null, scrollView.Content.RectTransform, null, null,
                        ContentMenuView.RectTransform));

            // The description button links up to the status bar, down to the edit button or the
            // grid, right to the filter button, and left to the menu.
            descriptionButtonNode
                ?.Up(statusBarBox.Right)
                .Down(editButtonNode != null ? editButtonNode : (gridViewBox != null ? gridViewBox.Left : null))
                .Right(filterButtonNode)
                .Left(contentMenuFirst);

            editButtonNode
                ?.Up(descriptionButtonNode != null ? descriptionButtonNode : statusBarBox.Left)
                .Down(gridViewBox?.Left)
                .Right(filterButtonNode)
                .Left(contentMenuFirst);

            // The filter button sits on the right, so its down move goes to the grid's right edge.
            filterButtonNode
                ?.Up(statusBarBox.Right)
                .Left(editButtonNode != null ? editButtonNode : (descriptionButtonNode != null ? descriptionButtonNode : contentMenuFirst))
                .Down(gridViewBox?.Right);

            errorRetryButtonNode
                ?.Up(statusBarBox.Left)
                .Left(contentMenuFirst);

            // Focus starts at the description button when it exists, then the grid, then the menu.
            var defaultNode = descriptionButtonNode ?? gridViewBox?.Left ?? contentMenuFirst;
            navigation.Default = defaultNode;
            navigation.UpdateTopology();
        }

        void StartEditMode()
        {
            isEditing = true;
            startEditButton.Active = false;
            finishEditButton.Active = true;
            Controller.StartEditing();

            // Only tiles currently visible are refreshed here.
            gridView.VisibleItems.OfType<TileContainerView>().ForEach(t => t.EditModeUpdate());
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate = true;
        }

        void EndEditMode()
        {
            isEditing = false;
            finishEditButton.Active = false;
            startEditButton.Active = true;
            // Dispatches the removal of the selected tiles. The grid is then cleared, and the
            // removal's update message reloads it.
            Controller.FinishEditing();
            
            gridView.UpdateDataCount();
            gridView.Clear();
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate = true;
        }
    }
}
