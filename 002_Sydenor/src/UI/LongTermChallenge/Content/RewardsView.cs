/*
 * Lays out a row of reward items, with coins first, experience second and then one icon per part
 * image URL. The whole row is scaled down uniformly when it would not fit. Each SetRewards call
 * destroys the previous items, builds new ones and asks for a layout.
 */
using System.Collections.Generic;
using Sydenor.UI.CompletionScreen;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// A row of rewards: coins, experience, then the avatar parts, scaled together to fit the
    /// view. Selectable through ButtonComponent so navigation can stop on it.
    /// </summary>
    public class RewardsView : UIView
    {
        private const float Space = 16f;

        private readonly List<RewardView> items = new List<RewardView>();
        private Button button;

        /// <summary>
        /// The Button is found or added on first access and then cached.
        /// </summary>
        public Button ButtonComponent => button != null ? button : button = GetComponent<Button>() ?? gameObject.AddComponent<Button>();

        public void SetRewards(int coins, int experience, params string[] partImageUrls)
        {
            items.ForEach(item => Destroy(item.gameObject));
            items.Clear();
            // Coins and experience get an item only when positive; zero or a negative value adds
            // nothing.
            if (coins > 0)
            {
                AddItem().Set($"+{coins}", Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-coin"));
            }
            if (experience > 0)
            {
                AddItem().Set($"+{experience}", Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-xp"));
            }
            foreach (var url in partImageUrls)
            {
                AddItem().Set(string.Empty, url);
            }
            NeedsLayoutChildren = true;
        }

        private RewardView AddItem()
        {
            var item = Create<RewardView>(transform, "reward");
            items.Add(item);
            return item;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // An empty row leaves nothing to place and would make the row width negative.
            if (items.Count == 0)
            {
                return;
            }
            // The row width is the items' widths plus 16 between each pair, e.g. three items 80
            // wide give 240 + 32 = 272.
            var rowWidth = Space * (items.Count - 1);
            items.ForEach(item => rowWidth += item.Width);
            // The scale never goes above 1 and shrinks to fit both the width and the first item's
            // height. With a width of 200 and the 272 row above, the scale is about 0.735.
            var scale = Mathf.Min(1f, Width / rowWidth, Height / items[0].Height);
            var left = (Width - rowWidth * scale) / 2f;
            foreach (var item in items)
            {
                item.transform.localScale = new Vector3(scale, scale, 1f);
                item.Left = left;
                item.CenterY = Height / 2f;
                // Each step advances by the scaled width plus the scaled gap, matching the scaled
                // row width used for centring.
                left += (item.Width + Space) * scale;
            }
        }
    }
}
