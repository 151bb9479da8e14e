/*
 * Builds an overlay screen from three side-by-side parts: a strip covering the left safe-area
 * inset, the 136-wide content menu filled with the standard buttons, and a 600-wide extended
 * panel. LayoutChildren places them left to right at full height. InnerNavigation rebuilds
 * directed navigation linking the menu's nodes with the panel's. The analytics path comes from
 * Address, settable only by subclasses, through a factory resolved in Awake.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using PeldaRia.Analytics;
using PeldaRia.UI;
using Sydenor.UI.Common.ScreenSystem;
using System.Linq;
using Sydenor.UI.Common.Consts;
using Caliburn.Micro;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.ContentMenu
{
    public abstract class ExtendedMenuScreen : OverlayScreenWithNavigation, IScaling<DashboardScaling>
    {
        protected ContentMenuView ContentMenuView { get; private set; }
        protected ExtendedPanelView ExtendedPanelView { get; private set; }
        private UIView safeOffset;
        private IViewAnalyticDataFactory viewAnalyticDataFactory;

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            BackgroundColor = Colors.Design3.Background.OverlayDialog;
            ExtendedPanelView = Create<ExtendedPanelView>(transform, "ExtendedPanelView");
            ContentMenuView = Create<ContentMenuView>(transform, "ContentMenuView");

            safeOffset = Create<UIView>(transform, "safeOffset");
            // Matches the strip colour to the menu so the inset reads as part of the menu.
            safeOffset.BackgroundColor = ContentMenuView.BackgroundColor;

            ContentMenuView.MainContentMenuSetup(ContentMenuView);
        }

        protected override void Awake()
        {
            base.Awake();
            
            // Resolved from the IoC container once, and AnalyticPath uses it on every read.
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ExtendedPanelView.Height = ContentMenuView.Height = safeOffset.Height = Height;
            ContentMenuView.Width = 136;
            safeOffset.Width = SafeAreaLeftOffset;
            // Each part starts at the right edge of the one before it, so a wider safe-area inset
            // shifts the menu and panel right.
            ContentMenuView.Left = safeOffset.Right;
            ExtendedPanelView.Width = 600f;
            ExtendedPanelView.Left = ContentMenuView.Right;
            ExtendedPanelView.NeedsLayoutChildren = true;
        }

        public Backend.ContentProvider.IScreenAddress Address { get; protected set; }
        public override global::PeldaRia.Analytics.IAddressableViewAnalyticsData AnalyticPath => viewAnalyticDataFactory.ScreenAnalyticsData(Address);

        protected override void InnerNavigation(UINavigation navigation)
        {
            if (navigation == null || !navigation.enabled)
            {
                return;
            }

            // Clearing first drops nodes from earlier passes, since both views register their
            // buttons anew.
            navigation.Clear();

            var (topBorderLeft, leftList) = ContentMenuView.GetBorderNodes(navigation);
            var (topBorderRight, rightList) = ExtendedPanelView.GetBorderNodes(navigation);

            // Initial focus goes to the menu's first button, or to null when the menu is empty.
            navigation.Default = topBorderLeft;

            // Uses the panel's first list node when the panel reports no border. That node is null
            // if the panel's list is null or empty.
            var rightFirst = rightList?.FirstOrDefault();
            var topBorder = topBorderRight ?? rightFirst;
            ContentMenuView.Navigation(navigation, topBorder, rightFirst, rightList);
            // The panel links back to the menu's border node and to the first node of the menu's
            // list.
            ExtendedPanelView.Navigation(navigation, topBorderLeft, leftList.First());

            navigation.UpdateTopology();
        }
    }
}
