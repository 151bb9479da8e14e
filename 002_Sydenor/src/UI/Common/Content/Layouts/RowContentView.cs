/*
 * Shows a vertically scrolling page that lazily creates one view per child of a composite content
 * container, with a status bar header kept as item 0. Set stores the children and shows the
 * loading overlay, and CreateItem then builds the row views on demand. Each row view's state
 * changes feed UpdatePageState, which combines them into one page state that drives the loading
 * and error overlays. Refresh re-initialises existing row views in place by matching addresses.
 * Navigation links each navigable row to its neighbours, and focus tracking decides whether a down
 * press adds another row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using Sydenor.UI.StatusBar;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.Layouts
{
    public class RowContentView : UILazyScrollView<ContainerView>, IContentView, INavigableLegacy
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Child containers from the last accepted Set call, null before that; child N belongs to
        /// item N+1 because item 0 is the status bar.
        /// </summary>
        private IReadOnlyList<IContentContainer> contentContainers;
        private StatusBarView statusBarView;
        private LoadingView loadingView;
        private ErrorScreenOverlayView errorView;
        /// <summary>
        /// Button to scroll back to top of the content.
        /// </summary>
        private SimpleButton backToTopButton;
        /// <summary>
        /// One background for the whole content, to preserve the continuity of the image when scrolling between rows.
        /// </summary>
        private DetailPageBackgroundView backgroundView;
        /// <summary>
        /// State based on the state of ContainerViews in this row.
        /// Error if all containers are Error or a container with IsNecessaryForPage set to true is Error.
        /// Ready if any container is Ready and all containers are Ready or have IsNecessaryForPage set to false.
        /// Loading otherwise.
        /// </summary>
        private DataLoadState currentState;
        /// <summary>
        /// Recomputed on every navigation focus change and read by OnNavigateDown.
        /// </summary>
        private bool isSelectionInContainer;
        /// <summary>
        /// Handed to the error overlay each time it is shown, so a later assignment only takes
        /// effect the next time the overlay appears.
        /// </summary>
        public Action RetryLoadCallback { get; set; }
        /// <summary>
        /// Raised on page state changes, overlay toggles and row creation, and forwarded from the
        /// header and from every created row view.
        /// </summary>
        public Action NeedsNavigationUpdate { get; set; }

        /// <summary>
        /// This method is used to determine if we have used Set method to set StaticCarousel based on the containers.
        /// </summary>
        public bool ContainersLoaded()
        {
            // Stays true after the first accepted Set, because Clear keeps the list and nothing
            // here sets it back to null.
            return contentContainers != null;
        }

        protected override void Initialize()
        {
            base.Initialize();
 
            // The stock vertical scroll bar is removed, but scrolling itself still follows
            // Vertical, which the overlays switch off and on.
            Destroy(VerticalScrollBar.gameObject);
            // Creates the header once; the AddItem call below adds this same instance.
            statusBarView = GetHeader();

            Margins = new Insets(40, 0, 0, 40);

            loadingView = UIRect.Create<LoadingView>(transform, "loadingView");
            errorView = UIRect.Create<ErrorScreenOverlayView>(transform, "errorView");
            // The background is parented to Content so it scrolls with the rows, and it stays
            // hidden until SetBackground receives data.
            backgroundView = UIRect.Create<DetailPageBackgroundView>(Content.transform, "backgroundView");
            backgroundView.Active = false;
            errorView.Active = false;
            // The back-to-top button is not created on tvOS, so Update and LayoutChildren check it
            // for null.
            if (!Platform.IsTvOs)
            {
                backToTopButton = ButtonFactory.Design3.Create(transform, "backToTopButton",
                    ButtonStyles.Close.LargeDark, null,
                    Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-back-to-top"), true, BackToTop);
            }

            // The page starts in Loading, so the loading overlay covers it until rows report their
            // state.
            StateChanged(DataLoadState.Loading);

            // The header becomes item 0, which is why CreateItem skips row 0 and Clear keeps one
            // item.
            AddItem(GetHeader());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Recomputes the page state from the current row views, since they may have changed
            // while the page was disabled.
            UpdatePageState();

            // Rows that failed start their load again when the page is shown, and rows that are
            // ready are told the page reappeared.
            GetItems().OfType<DataContainerView>().Where(x => x.State == DataLoadState.Error).ForEach(x => x.Reload());
            GetItems().OfType<DataContainerView>().Where(x => x.State == DataLoadState.Ready)
                .ForEach(x => x.OnPageReappeared());

            // Paired with the removal in OnDisable, so a hidden page does not react to down
            // presses.
            InputController.Instance.Down += OnNavigateDown;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputController.Instance.Down -= OnNavigateDown;
        }

        /// <summary>
        /// Loads the next row only if the selection is inside this view.
        /// </summary>
        private void OnNavigateDown()
        {
            if (isSelectionInContainer)
            {
                // Adds a row ahead of the lazy scrolling, so moving focus down can reach a row
                // that does not exist yet.
                ForceAddItem();
            }
        }

        private void StateChanged(DataLoadState state)
        {
            currentState = state;
            // Empty is handled like Loading, and Ready or any other value hides both overlays.
            switch (state)
            {
                case DataLoadState.Empty:
                case DataLoadState.Loading:
                    ShowLoadingView(true);
                    break;
                case DataLoadState.Error:
                    // Only the error overlay is requested here, because ShowErrorView hides the
                    // loading overlay itself.
                    ShowErrorView(true);
                    break;
                case DataLoadState.Ready:
                default:
                    ShowLoadingView(false);
                    ShowErrorView(false);
                    break;
            }

            NeedsNavigationUpdate?.Invoke();
        }

        private void UpdatePageState()
        {
            // With only the header present there are no rows to judge, so the state is left
            // unchanged, which right after Set means Loading.
            if (GetItems().Count <= 1)
            {
                return;
            }

            // Example with two rows, one Ready and one Error that is not necessary: all failed is
            // false, critical fail is false, loaded is true, so the page is Ready; if the failing
            // row were necessary, it would be Error. With items present but no DataContainerView
            // among them, All over the empty set is true, so the result is Error.
            var isAllFailed = GetItems().OfType<DataContainerView>().All(x => x.State == DataLoadState.Error);
            var isCriticalFail = GetItems().OfType<DataContainerView>().Any(x => x.State == DataLoadState.Error && x.IsNecessaryForPage);
            var isLoaded = GetItems().OfType<DataContainerView>().Any(x => x.State == DataLoadState.Ready) &&
                           GetItems().OfType<DataContainerView>().All(x => x.State == DataLoadState.Ready || !x.IsNecessaryForPage);

            var newState = isAllFailed ? DataLoadState.Error :
                isCriticalFail ? DataLoadState.Error :
                isLoaded ? DataLoadState.Ready :
                DataLoadState.Loading;

            StateChanged(newState);
        }

        private void ContainerViewStateChanged(DataContainerView container, DataLoadState state)
        {
            UpdatePageState();
            // A row's state change can alter its height, so the layout is redone.
            NeedsLayoutChildren = true;
        }

        protected override ContainerView CreateItem(int row)
        {
            // Row 0 is the header added in Initialize, so no view is created for it.
            if (row == 0)
            {
                return null;
            }

            var rowIndex = row - 1;

            // Returns null when no container exists for this row, whether Set has not run or the
            // index is past the end of the list.
            if (contentContainers == null || contentContainers.Count <= rowIndex)
            {
                return null;
            }

            var con = contentContainers[rowIndex];
            var item = ContainerViewFactory.CreateContainerView(con, this);
            // The name joins the row number and the address path; for row 3 it starts with "3-".
            item.name = $"{row}-{con.Address.Path}";
            item.Width = Width;
            item.RowIndex = rowIndex;
            item.SizeChanged += () => { NeedsLayoutChildren = true; };
            // Each row's state change re-runs the page state aggregation; the lambda captures item
            // so the handler receives its source.
            item.StateChanged += (state) => { ContainerViewStateChanged(item, state); };
            item.NeedsNavigationUpdate = () => NeedsNavigationUpdate?.Invoke();
            NeedsNavigationUpdate?.Invoke();
            return item;
        }

        protected override void OnItemAdded(ContainerView item)
        {
            base.OnItemAdded(item);
            if (item is DataContainerView view)
            {
                // Data row views get their container only once added, looked up by the RowIndex
                // set in CreateItem.
                view.Init(contentContainers[view.RowIndex]);
            }
        }

        private void ShowLoadingView(bool show)
        {
            // Showing the loading overlay first hides the error overlay, so these two methods
            // never leave both overlays active.
            if (show && errorView.Active)
            {
                ShowErrorView(false);
            }

            // While loading, the rows are hidden and vertical scrolling is switched off; hiding
            // the overlay restores both.
            itemsVisible = !show;
            loadingView.Active = show;
            Vertical = !show;
            NeedsLayoutChildren = true;
        }

        public (float, float) GetVerticalPosition(ContainerView item)
        {
            // Returns (0, 0) for every item.
            return new(0, 0);
        }

        //after error view is not visible, we need to load images, etc.
        public void ShowErrorView(bool show)
        {
            if (show)
            {
                // Both branches return early when the overlay is already in the requested state,
                // so repeated calls neither toggle item updates again nor raise the navigation
                // event.
                if (errorView.Active)
                {
                    return;
                }

                if (loadingView.Active)
                {
                    ShowLoadingView(false);
                }

                errorView.Active = true;
                errorView.Retry = RetryLoadCallback;
                itemsVisible = false;
                // Item updates pause while the error overlay is up; the hide branch turns them
                // back on so rows can load again.
                EnableUpdateItems(false);
                // Moved to the last sibling so the overlay draws over the rows.
                errorView.SetAsLastSibling();
                Vertical = false;
            }
            else
            {
                if (!errorView.Active)
                {
                    return;
                }

                errorView.Active = false;
                itemsVisible = true;
                EnableUpdateItems(true);
                Vertical = true;
            }

            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();
        }

        private StatusBarView GetHeader()
        {
            if (statusBarView == null)
            {
                statusBarView = UIRect.Create<StatusBarView>(Content.transform, "statusBarView");
                statusBarView.NeedsNavigationUpdate = () => NeedsNavigationUpdate?.Invoke();
            }
            return statusBarView;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Content.Width = Width;
            Content.Left = 0;
            loadingView.SetPreferredSize();
            loadingView.Center = Size / 2;

            backgroundView.Position = Vector2.zero;
            backgroundView.Width = Width;
            // Aligns the background with the rows' left edge and keeps it first among Content's
            // children so it draws behind them.
            SetItemLeft(backgroundView);
            backgroundView.SetAsFirstSibling();
            backgroundView.NeedsLayoutChildren = true;

            if (backToTopButton != null)
            {
                // Keeps the button 20 units in from the right and bottom edges.
                backToTopButton.Right = Width - 20;
                backToTopButton.Bottom = Height - 20;
            }

            if (errorView == null)
            {
                return;
            }

            // The error overlay starts under the header and fills the rest of the height, and the
            // header is raised above it so it stays reachable.
            errorView.Position = new Vector2(0, statusBarView.Bottom);
            errorView.Size = new Vector2(Width, Height - errorView.Top);
            statusBarView.SetAsLastSibling();
        }

        public void Set(IContentContainer container)
        {
            // Clearing happens before the type check, so a rejected container still leaves only
            // the header.
            Clear();
            if (!(container is ICompositeContentContainer compositeContentContainer))
            {
                Log.Warn("The row content view can handle only composite content containers! " +
                         "Container: {container}, Address: {Addr}", container.GetType().Name, container.Address);
                return;
            }

            SetBackground(compositeContentContainer.MetaData?.Background);

            contentContainers = compositeContentContainer.Containers;

            // Shows loading and enables item updates so rows start being created; the page state
            // then follows as the rows report.
            ShowLoadingView(true);
            EnableUpdateItems(true);
            NeedsLayoutChildren = true;
        }

        private void SetBackground(BackgroundImageViewModel data)
        {
            backgroundView.Active = data != null;
            if (data != null)
            {
                backgroundView.Set(data);
            }
        }

        private void Clear()
        {
            // Keeps the first item, the status bar.
            Clear(1); //clear everything but status bar
        }

        /// <summary>
        /// Change data in containers.
        /// Do not change number of containers.
        /// Try again for containers that failed to load.
        /// </summary>
        public void Refresh(IContentContainer container)
        {
            if (!(container is ICompositeContentContainer compositeContentContainer))
            {
                Log.Warn("The row content view can handle only composite content containers! " +
                         "Container: {container}, Address: {Addr}", container.GetType().Name, container.Address);
                return;
            }

            SetBackground(compositeContentContainer.MetaData?.Background);

            // Only existing views are reused, so Refresh never adds or removes rows.
            var containers = GetItems(); //status bar + containers views

            // Each incoming child is matched to a view by address with a comparer that ignores
            // some parameters; a child without a match is ignored.
            foreach (var con in compositeContentContainer.Containers ?? new List<IContentContainer>())
            {
                // A composite child whose containers are not set yet, or that failed, is skipped,
                // and its view keeps its old content.
                if (con is ICompositeContentContainer conCompContainer &&
                    (!conCompContainer.ContainersSet || conCompContainer.IsFaulted))
                {
                    continue; //This container is not yet ready or failed to load
                }

                if (con is IDataContentContainer<IContentData> dataCon && dataCon.Data == null)
                {
                    continue; //No new data for this container
                }

                (containers.FirstOrDefault(x =>
                    x is DataContainerView containerView &&
                    ContentContainerAddress.CommonExcludedParametersComparer.Equals(containerView.Address, con.Address))
                    as DataContainerView)?.Init(con);
            }
            NeedsLayoutChildren = true;
        }

        public (Node left, Node right, List<Node> up) GetBorderNodes(UINavigation navigation)
        {
            var header = statusBarView.GetBorderNodes(navigation);
            Node bottom = null;
            var list = new List<Node>();
            // The header's left node always comes first in the up list.
            list.Add(header.Left); //The status bar has both verticals and horizontal buttons, default to left

            if (errorView != null && errorView.Active)
            {
                // When the error overlay shows, its button is the bottom node and the only entry
                // added after the header.
                bottom = navigation.Add(errorView.ButtonComponent);
                list.Add(bottom);
            }
            else if (currentState == DataLoadState.Ready)
            {
                var containers = GetItems().Where(item => item.HasNodes()).ToList();
                foreach (var container in containers)
                {
                    var left = container.GetBorderNodes(navigation).LeftList;
                    if (left != null)
                    {
                        list.AddRange(left);
                    }
                }

                // Index 1 skips the first navigable item, normally the header; with one or no
                // item, the bottom falls back to the header's left node.
                bottom = containers.Count > 1
                    ? containers[1].GetBorderNodes(navigation).Left
                    : header.Left;
            }

            // Outside Error and Ready, the bottom stays null and the up list holds only the header
            // node.
            return new ValueTuple<Node, Node, List<Node>>(header.Left, bottom, list);
        }

        /// <summary>
        /// Navigation setup for top left link and left link.
        /// </summary>
        public void Navigation(UINavigation navigation, Node topLeftNeighbour, Node leftNeighbour, RectTransform leftRect)
        {
            // The focus callback is replaced on every call, not added to.
            navigation.FocusChanged = () => { OnNavigationFocusChanged(navigation); };

            if (errorView != null && errorView.Active)
            {
                var error = navigation.Add(errorView.ButtonComponent);
                // The error button leads left to leftRect and up to the header, and the header's
                // down neighbour is the error button.
                error.Left(leftRect).Up(statusBarView.RectTransform);
                statusBarView.Navigation(  //top left
                    navigation,
                    new Node.NavBox(
                        null,
                        null,
                        error,
                        leftNeighbour,
                        null,
                        null,
                        null,
                        leftRect,
                        null, null, null,
                        null, null));
                return;
            }
            // Rows flagged EmptyContent and views without nodes are left out, so navigation jumps
            // over them; the header is included when it has nodes.
            var containers = GetItems().Where(x => !(x is DataContainerView x2 && x2.EmptyContent)).Where(item => item.HasNodes()).ToList();
            for (var i = 0; i < containers.Count; i++)
            {
                // Example with three items A, B and C: B links up to A and down to C, A has
                // nothing above it, and C has nothing below it.
                ItemNavigation(navigation, containers[i],
                    i > 0 ? containers[i - 1] : null,
                    i < containers.Count - 1 ? containers[i + 1] : null,
                    leftNeighbour, leftRect);
            }
        }

        private void ItemNavigation(UINavigation navigation, ContainerView item, ContainerView previousItem,
            ContainerView nextItem, Node leftNeighbour, RectTransform leftRect)
        {
            Node.NavBox previousNodes = null;
            if (previousItem != null)
            {
                previousNodes = previousItem.GetBorderNodes(navigation);
            }

            Node.NavBox nextNodes = null;
            if (nextItem != null)
            {
                nextNodes = nextItem.GetBorderNodes(navigation);
            }

            // Up uses the previous item's bottom nodes, down uses the next item's top nodes, and
            // left uses the shared neighbour; right stays null.
            item.Navigation(navigation,
                new Node.NavBox(
                    previousNodes?.Bottom,
                    null,
                    nextNodes?.Top,
                    leftNeighbour,
                    previousNodes?.TopRect,
                    null,
                    nextNodes?.TopRect,
                    leftRect,
                    null, previousNodes?.BottomList, null,
                    nextNodes?.TopList, null));
        }

        protected override void Update()
        {
            base.Update();
            if (backToTopButton != null)
            {
                // Shown once the content is scrolled more than 10 units from the top.
                backToTopButton.Active = ContentOffset.y > 10;
            }
        }

        private void OnNavigationFocusChanged(UINavigation navigation)
        {
            // True when the selected node's rect has any RowContentView ancestor, not only this
            // one.
            isSelectionInContainer =
                navigation.Selected
                && navigation.Selected.Rect
                .GetComponentInParent<RowContentView>() != null;
        }

        /// <summary>
        /// Scrolls to top of StaticCarousel.
        /// </summary>
        private void BackToTop()
        {
            // Sets the content offset back to 0.
            ContentOffsetY = 0;
        }
    }
}
