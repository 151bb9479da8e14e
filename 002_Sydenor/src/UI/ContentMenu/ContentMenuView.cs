/*
 * Lays out a narrow vertical menu of buttons and wires them for clicks, selection and directed
 * keyboard or controller navigation. Buttons are created through the AddButton overloads and kept
 * in one list in creation order. Each click is forwarded to a ContentMenuController added to the
 * same object in Awake. LayoutChildren splits the active buttons into top, middle and bottom
 * groups. Top buttons stack down from the top, bottom buttons stack up from near the bottom, and
 * middle buttons are centred between them with a gap from GetButtonSpacing, switching to compact
 * heights when space runs short. GetBorderNodes and Navigation register the buttons as navigation
 * nodes and link them to a neighbouring list of nodes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using IEVO.UI.uGUIDirectedNavigation;
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ContentMenu.Buttons;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.ContentMenu
{
    public class ContentMenuView : UIView
    {
        /// <summary>
        /// Caps the gap between middle buttons and is also the top offset where the first top
        /// button starts.
        /// </summary>
        private const float MaxButtonSpacing = 40;

        private const string MenuButtonName = "menu";
        private const string BackButtonName = "back";

        private const string SearchButtonName = "search";
        private const string HomeButtonName = "home";
        private const string ChallengesButtonName = "challenges";
        private const string RoutesButtonName = "routes";
        private const string EventsButtonName = "events";
        private const string WorkoutsButtonName = "workouts";

        private const string NewContentButtonName = "new";

        /// <summary>
        /// Holds every added button in creation order, which decides stacking within each group and
        /// which button becomes the first navigation node; only ClearButtons removes entries.
        /// </summary>
        private readonly List<BaseContentMenuButton> buttons = new List<BaseContentMenuButton>();
        private ContentMenuController controller;

        protected override void Awake()
        {
            base.Awake();
            // The controller must exist before any button is added, since click handlers and the
            // profile button read it.
            controller = this.AddComponent<ContentMenuController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.NonContextual.DarkInkBlue.Default;
            // The width of 136 matches the width the hosting screen sets, and the height is
            // replaced by the parent's layout.
            Size = new Vector2(136, 1000);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // setup buttons themselves
            buttons.ForEach(b =>
            {
                // Every button, active or not, spans the full menu width at its preferred height
                // before grouping.
                b.Size = new Vector2(Width, b.PreferredHeight);
                b.Left = 0;
            });
            var activeButtons = buttons.Where(x => x.Active).ToList();
            var topButtons = activeButtons.Where(b => b.Order == ContentMenuOrder.Top).ToList();
            var middleButtons = activeButtons.Where(b => b.Order == ContentMenuOrder.Middle).ToList();
            var bottomButtons = activeButtons.Where(b => b.Order == ContentMenuOrder.Bottom).ToList();

            // align top and bottom buttons.
            var currentTop = MaxButtonSpacing;
            // Each top button starts where the previous one ended, so heights of 100 starting at
            // 40 put the tops at 40 and 140.
            foreach (var topButton in topButtons)
            {
                topButton.Top = currentTop;
                currentTop += topButton.Height;
            }

            var currentBottom = Height - 26f;
            // Bottom buttons stack upward from 26 above the view's bottom edge, with the first one
            // added sitting lowest.
            foreach (var bottomButton in bottomButtons)
            {
                bottomButton.Bottom = currentBottom;
                currentBottom -= bottomButton.Height;
            }

            // calc middle buttons spacing
            var spacing = GetButtonSpacing(out bool needCompactSize);

            // apply compact height for buttons if needed
            if (needCompactSize)
            {
                // Compact heights go only to middle and bottom ContentMenuButtons and top
                // UserMenuButtons, and other button types keep their height; GetButtonSpacing has
                // already decided compaction from the full heights.
                middleButtons.OfType<ContentMenuButton>().ForEach(x => x.Height = x.CompactHeight);
                topButtons.OfType<UserMenuButton>().ForEach(x =>
                {
                    x.Height = x.CompactHeight;
                });
                bottomButtons.OfType<ContentMenuButton>().ForEach(x =>
                {
                    x.Height = x.CompactHeight;
                    x.Bottom = Height;
                });
            }

            // calc total height of top, middle and bottom buttons
            var topTotal = topButtons.LastOrDefault()?.Bottom ?? MaxButtonSpacing;
            // Without top or bottom buttons, the edges fall back to the same 40 and Height − 26
            // used for stacking, so the middle block is centred between those margins.
            var bottomTotal = bottomButtons.FirstOrDefault()?.Top ?? (Height - 26f);
            // Sums each height plus one gap and removes the trailing gap, so six 80-high buttons
            // with spacing 4 give 6·84 − 4 = 500.
            var middleTotal = middleButtons.Sum(x => x.Height + spacing) - spacing;

            // align middle buttons
            currentTop = topTotal + (bottomTotal - topTotal - middleTotal) / 2;
            // With topTotal 140 and bottomTotal 894, the first middle button sits at 140 + (894 −
            // 140 − 500) / 2 = 267; if the block is taller than the space, the start moves above
            // topTotal.
            foreach (var middleButton in middleButtons)
            {
                middleButton.Top = currentTop;
                currentTop += middleButton.Height + spacing;
            }
        }

        /// <summary>
        /// Returns the gap between middle buttons and reports through needCompactSize whether
        /// compact heights are required, counting active buttons only. With Height 1000, six middle
        /// buttons of 80 and one bottom button of 80, the available space is 1000 − 480 − 308 − 80
        /// = 132. Since 132 + 154 is not negative, full heights stay. Half the height, 500, exceeds
        /// 480, so the gap is min(min(20, 132) / 5, 40) = 4.
        /// </summary>
        private float GetButtonSpacing(out bool needCompactSize)
        {
            needCompactSize = false;

            var buttons = this.buttons.Where(x => x.Active).ToList();
            var middleButtons = buttons.Where(x => x.Order == ContentMenuOrder.Middle).ToList();

            var middleTotal = middleButtons.Sum(x => x.Height);
            var bottom = buttons.Where(x => x.Order == ContentMenuOrder.Bottom).ToList();
            var bottomTotal = bottom.Sum(x => x.Height);
            var availableContentSpace = Height - middleTotal - 308f - bottomTotal;
            if (availableContentSpace + 154f < 0)
            {
                needCompactSize = true;

                // Recomputes the middle total with compact heights, for ContentMenuButton
                // instances only; this second check subtracts only the middle total and 308.
                middleTotal = middleButtons.Sum(
                    x => x is ContentMenuButton button ? button.CompactHeight : x.Height);
                availableContentSpace = Height - middleTotal - 308f;
                if (availableContentSpace + 154f < 0)
                {
                    // When even compact heights do not fit, needCompactSize stays true, layout
                    // proceeds with zero spacing and a warning is logged.
                    log.Warn($"Content menu buttons won't fit into the content menu with height {Height}");
                    return 0;
                }
            }

            // With fewer than two middle buttons there is no gap to fill.
            if (middleButtons.Count < 2)
            {
                return 0;
            }

            var halfScreen = Height / 2f;
            if (halfScreen > middleTotal)
            {
                // Shares the smaller of the free half-height and the available space across count
                // − 1 gaps, capped at MaxButtonSpacing; when the middle buttons already fill half
                // the height, no gap is added.
                return Mathf.Min(Mathf.Min(halfScreen - middleTotal, availableContentSpace) / (middleButtons.Count - 1),
                    MaxButtonSpacing);
            }

            return 0;
        }

        /// <summary>
        /// Marks as selected only the buttons whose address equals the given one, so buttons with
        /// no address always end up unselected.
        /// </summary>
        public void SelectButton(IScreenAddress address)
        {
            buttons.Where(button => button != null).ForEach(b =>
                b.Selected = b.Address?.Equals(address) ?? false
            );
        }

        private T AddButton<T>(string label, string iconUrl, ContentMenuOrder order, string buttonName)
            where T : BaseContentMenuButton
        {
            // The GameObject name joins "menu", the button name and the current count, so the
            // second button, named "search", becomes "menusearch_1".
            var button = Create<T>(transform, $"menu{buttonName}_{buttons.Count}");
            // A null label skips text and styling, as the back button uses; a null icon path skips
            // sprite loading.
            if (label != null)
            {
                button.Text = label;
                LabelFactory.Design3.Style(button.Label, LabelStyles.Text18Bold);
                button.Label.TrimSize();
            }

            if (iconUrl != null)
            {
                button.Icon = Resources.Load<Sprite>(iconUrl);
            }

            // The lambda captures the button, so the controller learns which one was clicked.
            button.Action += () => { controller.ButtonClicked(button); };
            button.Order = order;
            button.AddAddressableButtonAnalytics();
            // Only buttons added here take part in layout, selection and navigation.
            buttons.Add(button);
            return button;
        }

        private T AddButton<T>(IScreenAddress address, string label, string iconUrl, ContentMenuOrder order,
            string buttonName)
            where T : ContentMenuButton
        {
            // Shares creation with the general overload, then attaches the address that
            // SelectButton compares against.
            var button = AddButton<T>(label, iconUrl, order, buttonName);
            button.Address = address;
            return button;
        }

        public ContentMenuButton AddButton(IScreenAddress address, string label, string iconUrl,
            ContentMenuOrder order, string buttonName)
        {
            return AddButton<ContentMenuButton>(address, label, iconUrl, order, buttonName);
        }

        public void ClearButtons()
        {
            // Destroys each button's GameObject before emptying the list, so no detached buttons
            // stay in the hierarchy.
            buttons.ForEach(button => Destroy(button.gameObject));
            buttons.Clear();
        }

        public void AddBackButton()
        {
            AddButton<BackContentMenuButton>(null, @"Images/Design3/MainScreen/ContentMenu/icon-back",
                ContentMenuOrder.Top, BackButtonName);
        }

        public void AddUserProfileButton()
        {
            // The profile button receives the controller's user data and its own screen address
            // after the common setup.
            AddButton<UserMenuButton>(I18n.Get("ContentMenuViewMenuButton"), null, ContentMenuOrder.Top, MenuButtonName)
                .Set(controller.UserData, new UserMenuScreenAddress());
        }

        /// <summary>
        /// Registers every button, including inactive ones, as a navigation node in list order,
        /// each with three Explicit modes and one Manual mode; each call adds the buttons again and
        /// returns the new nodes.
        /// </summary>
        private List<Node> GetNodes(UINavigation navigation)
        {
            return buttons
                .Select(button => navigation.Add(button.ButtonComponent, null, true, null,
                    new Node.ModePreset(
                        DirectedNavigationType.Value.Explicit,
                        DirectedNavigationType.Value.Explicit,
                        DirectedNavigationType.Value.Explicit,
                        DirectedNavigationType.Value.Manual)))
                .ToList();
        }

        /// <summary>
        /// Returns the first node as the border and the rest as the list; with one button the list
        /// holds that same node, and with no buttons both are null and navigation is left
        /// untouched.
        /// </summary>
        public (Node border, List<Node> rightList) GetBorderNodes(UINavigation navigation)
        {
            if (buttons.Count == 0)
            {
                return (null, null);
            }

            var nodes = GetNodes(navigation);
            var border = nodes[0];
            var rightList = nodes.Count > 1 ? nodes.Skip(1).ToList() : new List<Node> {nodes[0]};
            return (border, rightList);
        }

        public void Navigation(UINavigation navigation, Node topRightNeighbour, Node rightNeighbour,
            List<Node> rightList)
        {
            // Builds nodes anew through GetNodes rather than reusing those from GetBorderNodes.
            var nodes = GetNodes(navigation);

            if (rightList != null)
            {
                // Every node after the first points right into the neighbour's list, which is
                // skipped when no list is given.
                nodes.Skip(1).ForEach(node => node.Right(rightList, false));
            }

            if (nodes.Count > 0)
            {
                // The first node gets Up(null) and also points right into the list, even when that
                // list is null.
                nodes[0].Up(null).Right(rightList, false);

                if (nodes.Count > 1)
                {
                    // Down(null) goes to the last node only when there is more than one.
                    nodes[nodes.Count - 1].Down(null);
                }
            }

            // A single-node menu also sends Down into the neighbour's list; the second check uses
            // Unity's object truth test on the first button.
            if (nodes.Count == 1 && buttons.First())
            {
                nodes[0].Down(rightList, false);
            }
        }

        /// <summary>
        /// Fills a menu with a fixed set: the profile button on top, search and five dashboard tabs
        /// in the middle, and new content at the bottom. The order of adding fixes stacking and
        /// navigation order, so the profile button becomes the border node.
        /// </summary>
        public static void MainContentMenuSetup(ContentMenuView menu)
        {
            menu.AddUserProfileButton();
            menu.AddButton(new SearchRoutesScreenAddress(),
                I18n.Get("ContentMenuViewSearchButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-search",
                ContentMenuOrder.Middle,
                SearchButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.HomeTab),
                I18n.Get("ContentMenuViewHomeButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-home",
                ContentMenuOrder.Middle,
                HomeButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.ChallengesTab),
                I18n.Get("ContentMenuViewChallengesButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-challenges",
                ContentMenuOrder.Middle,
                ChallengesButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.RouteTab),
                I18n.Get("ContentMenuViewRoutesButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-routes",
                ContentMenuOrder.Middle,
                RoutesButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.EventTab),
                I18n.Get("ContentMenuViewEventsButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-events",
                ContentMenuOrder.Middle,
                EventsButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.WorkoutTab),
                I18n.Get("ContentMenuViewWorkoutsButton"),
                @"Images/Design3/MainScreen/ContentMenu/icon-workout",
                ContentMenuOrder.Middle,
                WorkoutsButtonName);
            menu.AddButton(new DashboardScreenAddress(DashboardScreenTab.NewContentTab),
                I18n.Get("ContentMenuViewNewContent"),
                @"Images/Design3/MainScreen/ContentMenu/icon-new-content",
                ContentMenuOrder.Bottom,
                NewContentButtonName);
        }
    }
}
