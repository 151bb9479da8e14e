/*
 * Shows the open screens as a breadcrumb trail: a home icon for the first screen, then a separator
 * and an upper-cased name for each later screen. Only names of inactive screens are clickable. In
 * TopMost mode, which the active workout screen selects, the trail shows just that screen's name,
 * centred. CreateNavigation rebuilds the items, LayoutChildren positions them according to the
 * mode, and Navigation links the clickable items for directional input. Clicks go to the
 * controller component added in Awake.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationView : UIRect
    {
        private const int ItemsSpacing = 24;

        private const int LabelHeight = 50;
        
        private const string ItemsSeparatorPath = "Images/Workouts/Icons/icon-breadcrumb-separator";

        private const string HomeIconPath = "Images/Workouts/Icons/icon-home";
        
        /// <summary>
        /// Current crumbs in display order; rebuilt by CreateNavigation and read by layout and
        /// Navigation.
        /// </summary>
        private readonly List<UIRect> navigationItems = new List<UIRect>();

        private BreadcrumbNavigationViewController controller;

        private BreadCrumbNavigationMode navigationMode;
        
        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<BreadcrumbNavigationViewController>();
        }

        public void CreateNavigation(IEnumerable<BaseScreen> displayedScreens)
        {
            // Old items are destroyed and the list cleared before building, so repeated calls
            // don't stack crumbs.
            DestroyNavigationItems();
            navigationItems.Clear();

            var screensList = displayedScreens.ToList();

            // The first active screen decides the mode. If it is not a BaseWorkoutScreen, the cast
            // gives null and the earlier mode is kept.
            var topScreen = screensList.FirstOrDefault(s => s.Active) as BaseWorkoutScreen;
            navigationMode = topScreen != null ? topScreen.BreadCrumbNavigationMode : navigationMode;

            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                var labelItem = CreateNavigationLabel(topScreen.DisplayName, true);
                navigationItems.Add(labelItem);

                return;
            }

            // The first screen in the list becomes the home crumb; an empty list leaves no items
            // at all.
            var homeScreen = screensList.FirstOrDefault();

            if (homeScreen == null)
            {
                return;
            }
            
            navigationItems.Add(CreateHomeButton(homeScreen));
            
            foreach (var screen in screensList.Skip(1))
            {
                // Always true here, because the home button was added first, so every later screen
                // is preceded by a separator. Example: Home, List, Detail (active) gives home
                // icon, separator, LIST, separator, DETAIL.
                if (navigationItems.Count > 0)
                {
                    navigationItems.Add(CreateNavigationSeparator());
                }

                var navigationLabel = CreateNavigationLabel(screen.DisplayName, screen.Active);

                if (!screen.Active)
                {
                    // foreach gives each iteration its own screen variable, so each listener
                    // navigates to its own screen. The active crumb gets no Button and so cannot
                    // be clicked.
                    navigationLabel.AddComponent<Button>().onClick.AddListener(() => { controller.NavigateTo(screen); });
                    navigationLabel.AddComponent<MouseOverPointer>();
                }

                navigationItems.Add(navigationLabel);
            }
        }

        private void DestroyNavigationItems()
        {
            foreach (var item in navigationItems)
            {
                Destroy(item.gameObject);
            }
        }

        private UIButton CreateHomeButton(BaseScreen homeScreen)
        {
            var homeIcon = Resources.Load<Sprite>(HomeIconPath);
            var icon = ButtonFactory.CreateIconButton(transform, homeIcon);
            icon.OnClick.AddListener(() => controller.NavigateTo(homeScreen));
            return icon;
        }
        
        private UILabel CreateNavigationLabel(string screenName, bool active)
        {
            UILabel label = LabelFactory.Create(transform, 40, Fonts.Workouts.BarlowCondensed400);
            label.Text = screenName.ToUpper();
            // Lets the label's text receive pointer hits, which the Button added to inactive
            // labels relies on.
            label.TextComponent.raycastTarget = true;
            label.Color = active ? Colors.Workouts.Jonquil : Colors.Workouts.White;
            
            return label;
        }
        
        private UIImage CreateNavigationSeparator()
        {
            var separatorIcon = Resources.Load<Sprite>(ItemsSeparatorPath);
            var separator = Create<UIImage>(transform);
            separator.Sprite = separatorIcon;
            separator.Size = separator.NativeSize / 2;
            return separator;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                var screeName = navigationItems.FirstOrDefault();

                if (screeName == null)
                {
                    return;
                }
        
                if (screeName is UILabel label)
                {
                    // The single name wraps within the view's width, is cut off beyond the fixed
                    // 50-unit height, and is centred in the view.
                    label.VerticalOverflow = VerticalWrapMode.Truncate;
                    label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                    label.TrimSize(Width);
                    label.Height = LabelHeight;
                    label.Center = Size / 2;
                }
                
                return;
            }

            foreach (var item in navigationItems)
            {
                if (item is UILabel label)
                {
                    // Labels shrink to their text before the horizontal layout spaces all items 24
                    // units apart across the view's rect.
                    label.TrimSize();
                }
            }
            
            HorizontalLayout.LayoutGroup(navigationItems, new Rect(0, 0, Width, Height), ItemsSpacing);
        }

        public NavBox Navigation(UINavigation navigation, NavBox surrounding)
        {
            // Only an empty list is caught here; items with no Selectable are caught after
            // filtering.
            if (navigationItems.Count == 0)
            {
                return new NavBox();
            }
            
            // Only the home button and inactive labels have a Selectable; separators and the
            // active label never do. Example: Home, List, Detail (active) yields two navigation
            // items.
            var items = navigationItems.Where(itm => itm.GetComponent<Selectable>() != null)
                .Select(itm => navigation.Add(itm.GetComponent<Selectable>()))
                .ToList();

            if (items.Count == 0)
            {
                return new NavBox();
            }

            for (var i = 0; i < items.Count; i++)
            {
                // Each item leads up and down to the surrounding box, and neighbours are linked
                // both ways, left and right.
                items[i].Down(surrounding.Bottom).Up(surrounding.Top);

                if (i > 0)
                {
                    items[i].Left(items[i - 1]);
                    items[i - 1].Right(items[i]);
                }
            }
            
            // The chain's two ends link out to the surrounding box's left and right.
            items[0].Left(surrounding.Left);
            items[^1].Right(surrounding.Right);

            // The first item fills every slot of the box except the second, which takes the last
            // item.
            return new NavBox(items[0], items[^1], items[0], items[0]);
        }
    }
}
