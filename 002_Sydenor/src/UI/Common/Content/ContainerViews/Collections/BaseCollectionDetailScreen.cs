/*
 * Base screen for collection details. It builds a vertical scroll view holding a loading view, an
 * error overlay, a status bar and a grid, and switches between loading, populated and error states
 * when its controller asks. Awake creates the controller through the overridable CreateController,
 * so a subclass chooses the controller type. Initialize then connects the grid's data source and
 * load-more requests, and the overlay's retry, to that controller. Each state change raises
 * NeedsLayoutChildren and/or NeedsNavigationUpdate, so LayoutChildren and UpdateNavigation rebuild
 * placement and the focus graph for whichever views are active.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Common.Views.GridView;
using Sydenor.UI.ContentMenu;
using Sydenor.UI.StatusBar;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.ContainerViews.Collections
{
    public class BaseCollectionDetailScreen : ContentScreen
    {
        /// <summary>
        /// Created once in Awake and read by Initialize for the grid data source, load-more and
        /// retry wiring, so it must exist before Initialize runs.
        /// </summary>
        protected BaseCollectionDetailController controller { get; private set; }

        private LoadingView loadingView;
        private ErrorScreenOverlayView errorView;

        protected UIScrollView scrollView;
        protected StatusBarView statusBarView;

        protected GridView gridView;
        private SimpleButton backToTopButton;

        protected Transform ContentTransform => scrollView.Content.transform;
        protected float LeftMargin => 40f;
        /// <summary>
        /// This is the grid width with a 40-unit margin on each side. For example, a scroll view
        /// 1920 wide gives 1920 - 80 = 1840.
        /// </summary>
        protected float HorizontalSpace => scrollView.Width - LeftMargin * 2f;

        /// <summary>
        /// Subclasses override this to attach their own controller type. The result is cast back by
        /// the subclass, so the two must match.
        /// </summary>
        protected virtual BaseCollectionDetailController CreateController()
        {
            return AddComponent<BaseCollectionDetailController>();
        }

        protected override void Awake()
        {
            base.Awake();
            controller = CreateController();
        }

        protected override void Start()
        {
            base.Start();
            gridView.ViewPortRect = scrollView;
        }

        protected override void Update()
        {
            base.Update();

            // The button is only created off tvOS and stays null there. It shows once the content
            // has scrolled more than 10 units down.
            if (backToTopButton != null)
                backToTopButton.Active = scrollView.ContentOffset.y > 10f;
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = "scrollView";
            scrollView.Horizontal = false;
            scrollView.EnsureVisibleHorizontalMargins = Vector2.one * 48f;
            scrollView.EnsureVisibleVerticalMargins = Vector2.one * 48f;
            // The scroll bar object is destroyed, and scrolling stays vertical only because
            // Horizontal is false.
            Destroy(scrollView.VerticalScrollBar.gameObject);

            SetContentView(scrollView);

            loadingView = UIRect.Create<LoadingView>(ContentTransform, nameof(loadingView));
            errorView = UIRect.Create<ErrorScreenOverlayView>(ContentTransform, nameof(errorView));
            // Retry goes to the controller, which shows loading again and reloads the stored
            // address.
            errorView.Retry += controller.Retry;
            errorView.Active = false;

            statusBarView = UIRect.Create<StatusBarView>(ContentTransform, nameof(statusBarView));

            gridView = UIRect.Create<GridView>(ContentTransform, nameof(gridView));
            gridView.DataSource = controller.GridDataSource;
            // A change in grid height re-runs layout, which moves the overlays and the scroll
            // content height that are tied to the grid.
            gridView.HeightChanged += () => NeedsLayoutChildren = true;
            gridView.NeedsNavigationUpdate += () => NeedsNavigationUpdate = true;
            // The grid passes its offset and count straight to the controller's RequestLoadMore.
            gridView.RequestMore += controller.RequestLoadMore;

            if (global::PeldaRia.UI.Util.Platform.IsTvOs == false)
            {
                backToTopButton =
                    ButtonFactory.Design3.Create(transform, "backToTopButton", ButtonStyles.Close.LargeDark, null,
                        Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-back-to-top"), true,
                        new Action(BackToTop));
            }

            // These are moved last among the content's children so that Unity UI draws the
            // overlays above the grid and the status bar.
            loadingView.SetAsLastSibling();
            errorView.SetAsLastSibling();
        }


        /// <summary>
        /// Add new <see cref="ITileContainer"/>s to the <see cref="GridView"/>, if <paramref name="loadedMore"/> is <see langword="true"/>.
        ///
        /// There is an implicit requirement, that <paramref name="container"/> contains all <see cref="ITileContainer"/>s loaded so far.
        /// So any overrides need to respect this assumption.
        /// </summary>
        public void Populate(ICompositeContentContainer container, bool loadedMore)
        {
            // A first load or a full reload clears the tiles. A load-more keeps them and only
            // refreshes the count, which relies on the data source already holding the full list.
            if (loadedMore == false)
                gridView.Clear();
            
            gridView.UpdateDataCount();
            NeedsNavigationUpdate = true;
            errorView.Active = false;
            loadingView.Active = false;
            gridView.ToggleVisibility(true);
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            gridView.Width = HorizontalSpace;
            gridView.Left = LeftMargin;

            // Both overlays start 24 above the grid and fill the remaining height, with a minimum
            // size. For example, Height 1000 with gridView.Top 400 gives a loading height of 600,
            // while Height 500 with Top 450 gives 50, raised to 100.
            loadingView.Top = gridView.Top - 24f;
            loadingView.Left = 0;
            loadingView.Width = scrollView.Width;
            loadingView.Height = Mathf.Max(Height - gridView.Top, 100f);

            errorView.Top = gridView.Top - 24f;
            errorView.Left = 0f;
            errorView.Width = scrollView.Width;
            errorView.Height = Mathf.Max(Height - gridView.Top, 300f);

            scrollView.Content.Width = scrollView.Width;

            statusBarView.Width = scrollView.Width;
            statusBarView.Top = 0f;
            statusBarView.Left = 0f;

            if (backToTopButton != null)
            {
                backToTopButton.Right = Width - 20;
                backToTopButton.Bottom = Height - 20;
            }

            // In the error state the grid is inactive, so the content ends at the status bar and
            // nothing scrolls below it.
            scrollView.Content.Height = gridView.Active ? gridView.Bottom : statusBarView.Bottom;
        }

        public override void UpdateNavigation()
        {
            if (navigation == null || !navigation.enabled)
                return;

            // The graph is rebuilt from scratch on every call, so each state gets only the nodes
            // of its visible views.
            navigation.Clear();

            var (contentMenuFirst, contentMenu) = ContentMenuView.GetBorderNodes(navigation);
            var statusBarBox = statusBarView.GetBorderNodes(navigation);
            // Grid nodes only exist while the grid is active, so gridViewBox is null in the error
            // state.
            var gridViewBox = gridView.Active ? gridView.GetBorderNodes(navigation) : null;

            ContentMenuView.Navigation(navigation, statusBarBox.Left, gridViewBox?.Left, gridViewBox?.LeftList);

            // There is one branch per state. Error links the retry button under the status bar,
            // loading links the status bar alone, and populated links the status bar down to the
            // grid.
            if (errorView.Active)
            {
                var errorRetryButtonNode = navigation.Add(ErrorViewRetryButton);
                statusBarView.Navigation(navigation,
                    new Node.NavBox(null, null, errorView.RectTransform, ContentMenuView.RectTransform));
                errorRetryButtonNode.Left(contentMenuFirst).Up(statusBarView.RectTransform, 0.5f);
            }
            else if (loadingView.Active)
            {
                statusBarView.Navigation(navigation,
                    new Node.NavBox(null, null, null, ContentMenuView.RectTransform));
            }
            else
            {
                statusBarView.Navigation(navigation,
                    new Node.NavBox(null, null, gridView.RectTransform, ContentMenuView.RectTransform));

                gridView.Navigation(navigation,
                    new Node.NavBox(statusBarView.RectTransform, null, null,
                        ContentMenuView.RectTransform));
            }

            // Focus starts at the grid's left edge when there is a grid, otherwise at the first
            // content menu node.
            navigation.Default = gridViewBox?.Left ?? contentMenuFirst;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// This is null while the error overlay is hidden.
        /// </summary>
        protected Button ErrorViewRetryButton => errorView.Active ? errorView.ButtonComponent : null;

        protected override bool ShouldLoadContainers()
        {
            // Content arrives through the controller's loader rather than through ContentScreen,
            // and the single-argument Populate and Refresh overrides below are left empty to
            // match.
            return false;
        }

        public virtual void ShowLoading()
        {
            errorView.Active = false;
            loadingView.Active = true;
            // The grid stays active but hidden, so LayoutChildren still places the overlays from
            // gridView.Top while no tiles show.
            gridView.Active = true;
            gridView.ToggleVisibility(false);
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate = true;
        }

        public virtual void OnLoadingError()
        {
            errorView.Active = true;
            loadingView.Active = false;
            // Deactivating the grid also drops its navigation nodes and shrinks the content to the
            // status bar on the next layout.
            gridView.Active = false;

            NeedsNavigationUpdate = true;
        }

        protected override void Populate(IContentContainer container)
        {
        }

        protected override void Refresh(IContentContainer container)
        {
        }

        protected override void ContentMenuSetup(ContentMenuView menu)
        {
            menu.AddBackButton();
        }

        public override void OnEscape()
        {
            // Escape is ignored unless this screen is the top screen.
            if (IsOnTop == false)
                return;
            base.OnEscape();
        }

        private void BackToTop()
        {
            scrollView.ContentOffsetY = 0;
        }
    }
}
