/*
 * Lays out the dashboard status bar: it wraps each named child of the root in its item class, and
 * on every geometry change compares the available width with the summed preferred widths of the
 * shown items plus a fixed width per separator. When space runs short, it switches items to
 * compact mode in the order held by itemsToShrink until their declared savings cover the
 * shortfall. If even that is not enough, it adds the small class to every separator. It also links
 * the items into one left-to-right navigation chain.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
    public class StatusBar : UitkTemplateScript
    {
        private readonly StatusBarEquipment equipment;
        private readonly StatusBarCareer career;
        private readonly StatusBarCoins coins;
        private readonly StatusBarNotifications notifications;
        private readonly StatusBarFriends friends;
        private readonly StatusBarDevices devices;
        private readonly StatusBarSubscription subscription;

        private readonly List<StatusBarItem> items;

        private readonly List<StatusBarItem> itemsToShrink;
        private readonly List<VisualElement> separators;

        /// <summary>
        /// Only items currently displayed are counted, so a hidden item frees its preferred width
        /// for the others.
        /// </summary>
        private float ItemPrefWidthSum =>
            items.Where(x => x.GetDisplay()).Sum(item => item.ResponsiveElement.PreferredWidth);

        private const float SeparatorWidth = 66;

        /// <summary>
        /// Every separator found at construction is counted, whether it is shown or not.
        /// </summary>
        private float SeparatorWidthSum => separators.Count * SeparatorWidth;

        private float PreferredSum => ItemPrefWidthSum + SeparatorWidthSum;

        public StatusBar(VisualElement root) : base(root)
        {
            equipment = new StatusBarEquipment(root.AssertQ("Equipment"));
            career = new StatusBarCareer(root.AssertQ("Career"));
            coins = new StatusBarCoins(root.AssertQ("Coins"));
            notifications = new StatusBarNotifications(root.AssertQ("Notifications"));
            friends = new StatusBarFriends(root.AssertQ("Friends"));
            devices = new StatusBarDevices(root.AssertQ("Devices"));
            subscription = new StatusBarSubscription(root.AssertQ("Subscription"));

            items = new List<StatusBarItem> { equipment, career, coins, notifications, friends, devices, subscription };
            // This order sets the shrink priority: devices is compacted first and equipment last,
            // while notifications, friends and subscription never shrink.
            itemsToShrink = new List<StatusBarItem> { devices, career, coins, equipment };
            separators = root.Query("separator").ToList();

            root.RegisterCallback<GeometryChangedEvent>(_ =>
            {
                UpdateResponsiveContent();
            });
        }

        private void UpdateResponsiveContent()
        {
            var width = Root.contentRect.width;
            // Before the first layout the width is zero; without this guard every item would be
            // forced into compact mode.
            if (width < 1) return;
            
            var prefSum = PreferredSum;

            // Shrink if the content can no longer fit
            if (width >= prefSum)
            {
                // If it fits, reset any shrinking
                foreach (var item in itemsToShrink)
                {
                    item.ResponsiveElement.CompactMode = false;
                }

                foreach (var separator in separators)
                {
                    separator.SetDisplay(true);
                }
            }
            else
            {
                var missingSpace = prefSum - width;
                foreach (var item in itemsToShrink)
                {
                    // Example: a width of 800 and prefSum of 1000 leave 200 missing. Devices,
                    // saving 120, goes compact and leaves 80; career, saving 100, goes compact and
                    // leaves -20. Coins and equipment stay preferred because nothing is missing
                    // any more.
                    item.ResponsiveElement.CompactMode = missingSpace > 0.0f;
                    missingSpace -= item.ResponsiveElement.WidthSavings;
                }

                if (missingSpace > 0f)
                {
                    foreach (var separator in separators)
                    {
                        separator.AddToClassList("small");
                    }
                }
            }
        }

        public void NestedNavigation(UitkNavigation navigation, UitkNavigation.NavTarget up = default,
            UitkNavigation.NavTarget down = default,
            UitkNavigation.NavTarget left = default, UitkNavigation.NavTarget right = default)
        {
            // Flattening keeps the item order and then each item's own element order, so left and
            // right walk the bar from equipment to subscription. The outer ends hand off to the
            // given left and right targets.
            var elements = items.SelectMany(x => x.NavigableElements).ToList();

            for (int i = 0; i < elements.Count; ++i)
            {
                VisualElement current = elements[i];
                UitkNavigation.NavTarget newLeft = i == 0 ? left : elements[i - 1];
                UitkNavigation.NavTarget newRight = i == elements.Count - 1 ? right : elements[i + 1];
                current.Navigation(navigation).Left(newLeft).Right(newRight).Down(UitkNavigationExtensions.OneOf(down, left, right));
            }
        }
    }
}
