/*
 * Abstract base for grid-style menu screens. Initialize builds a background, a title bar whose
 * close button closes the screen, and a content area that stacks three centered button rows for
 * subclasses to fill. Awake asks the subclass to create its controller, LayoutChildren sizes the
 * title and content and configures the row layout groups, and Start builds the navigation map
 * through UpdateNavigation. Subclasses extend CreateNavigationMap and call base first, so the map
 * is cleared before they add their own nodes.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    public abstract class MenuScreenBase : BaseScreen
    {
        /// <summary>
        /// Format for icon resource paths; subclasses fill {0} with one of the icon names below.
        /// </summary>
        protected const string IconsPathFormat = "Images/Icons/{0}";

        protected const string iconEndRide = "menu-end-ride";
        protected const string iconSettings = "menu-inride-settings";
        protected const string iconFindRider = "menu-find-rider";
        protected const string iconStatistics = "menu-statistics";
        protected const string iconSplits = "menu-split";
        protected const string iconMap = "menu-map";
        protected const string iconVideo = "menu-video";
        protected const string iconSensors = "menu-sensors";
        protected const string iconTgBt = "menu-tg-bt";
        protected const string iconTgVolume = "menu-tg-volume";

        protected TitleViewBase title;

        private UIRect content;
        private VerticalLayoutGroup screenLayout;
        private HorizontalLayoutGroup topRowLayout;
        private HorizontalLayoutGroup middleRowLayout;
        private HorizontalLayoutGroup bottomRowLayout;

        protected UIRect topRow;
        protected UIRect middleRow;
        protected UIRect bottomRow;

        protected UINavigation Navigation;

        protected abstract void CreateController();

        public override bool AllowLegacyScaling => true;

        protected override void Awake()
        {
            base.Awake();
            
            CreateController();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            content = Create<UIRect>(transform, "content");

            title = Create<TitleViewDesktop>(transform);
            title.SetTitle(string.Empty);
            title.CloseButtonAction = Close;
            // Selecting the close button gives the screen an initially selected control.
            title.CloseButton.ButtonComponent.Select();
            
            screenLayout = content.AddComponent<VerticalLayoutGroup>();

            topRow = Create<UIRect>(content.transform, "topRow");
            topRowLayout = topRow.AddComponent<HorizontalLayoutGroup>();

            middleRow = Create<UIRect>(content.transform, "middleRow");
            middleRowLayout = middleRow.AddComponent<HorizontalLayoutGroup>();

            bottomRow = Create<UIRect>(content.transform, "bottomRow");
            bottomRowLayout = bottomRow.AddComponent<HorizontalLayoutGroup>();

            Navigation = AddComponent<UINavigation>();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            
            content.Width = Width;
            content.Height = Height;

            // Rows keep their own heights, sit 30 apart and are centered within the content area.
            screenLayout.childForceExpandHeight = false;
            screenLayout.spacing = 30;
            screenLayout.childAlignment = TextAnchor.MiddleCenter;

            SetButtonsRowLayout(topRowLayout);
            SetButtonsRowLayout(middleRowLayout);
            SetButtonsRowLayout(bottomRowLayout);
        }

        private void SetButtonsRowLayout(HorizontalLayoutGroup row)
        {
            // Children are neither resized nor stretched, so each button keeps the size it sets
            // itself; buttons sit 50 apart, centered in the row.
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 50;
            row.childAlignment = TextAnchor.MiddleCenter;
        }

        protected virtual void CreateNavigationMap()
        {
            // Overrides call this first so that nodes from an earlier build do not remain.
            Navigation.Clear();
        }

        protected void UpdateNavigation()
        {
            var navigationIsEnabled = Navigation.enabled;
            // A disabled navigation component gets no map. The map is built before UpdateTopology
            // so that the topology reflects the new nodes.
            if (!navigationIsEnabled) return;

            CreateNavigationMap();
            Navigation.UpdateTopology();
        }
    }
}
