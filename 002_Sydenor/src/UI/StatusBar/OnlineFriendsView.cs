/*
 * Builds a status-bar button that shows how many friends are online, made of an icon, a count
 * label and a small indicator. The attached OnlineFriendsViewController pushes counts through
 * SetOnlineFriends, which restyles the parts and raises ContentUpdated so a host can lay out
 * again. SetPreferredWidth sizes the button from the label, and LayoutChildren then positions
 * icon, label and indicator from that width and the height.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Factories;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.StatusBar
{
    public class OnlineFriendsView : UIButton
    {
        private static readonly Insets Insets = new Insets(20, 0, 20, 0);
        private static readonly Vector2 IconSize = new Vector2(32, 32);
        private const int Spacing = 16;

        /// <summary>
        /// Raised after every count change; the status bar hooks it to its own layout, since the
        /// label width may change.
        /// </summary>
        public Action ContentUpdated;

        private UIView indicator;

        protected override void Initialize()
        {
            base.Initialize();
            AddComponent<OnlineFriendsViewController>();
            AddComponent<MouseOverPointer>();
            BackgroundColor = Colors.Design3.NonContextual.DarkInkBlue.Default;
            
            Icon = Resources.Load<Sprite>("Images/Design3/MainScreen/StatusBar/icon-group");
            
            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text24Bold, Colors.Design3.Text.Default);

            indicator = UIRect.Create<UIView>(transform);
            indicator.name = "indicator";
            indicator.BackgroundColor = Colors.Design3.NonContextual.Eucalyptus.Default;
            indicator.Size = new Vector2(8, 4);
            // Half the 4-unit height, so the 8 by 4 indicator gets fully rounded ends.
            indicator.SetCornerRadius(indicator.Height / 2);
        }

        protected override void Start()
        {
            base.Start();
            // Starts in the zero-count style until the controller reports a real count.
            SetOnlineFriends(0);
        }

        public void SetOnlineFriends(int onlineFriendsCount)
        {
            var hasOnlineFriends = onlineFriendsCount > 0;
            SetStyle(hasOnlineFriends);
            label.Text = onlineFriendsCount.ToString();
            ContentUpdated?.Invoke();
        }

        private void SetStyle(bool hasOnlineFriends)
        {
            // Zero online dims label and icon and hides the indicator; any positive count shows
            // them active.
            label.Color = hasOnlineFriends ? Colors.Design3.Text.Default : Colors.Design3.Text.Subtle;
            Image.Color = hasOnlineFriends ? Colors.Design3.Icon.Active : Colors.Design3.Icon.Inactive;
            indicator.Active = hasOnlineFriends;
        }

        public override void SetPreferredWidth()
        {
            Image.Size = IconSize;
            label.TrimSize();
            // Width is label plus icon plus horizontal insets plus spacing; a 30-wide label gives
            // 30 + 32 + Insets.leftRight + 16.
            Width = Label.Width + IconSize.x + Insets.leftRight + Spacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Image.CenterY = Height / 2;
            Image.Left = Insets.left;
            label.CenterY = Height / 2;
            label.Left = Image.Right + Spacing;
            indicator.CenterX = Width / 2;
            // Bottom edge at Height - 4, e.g. 68 for the 72-high item the status bar uses.
            indicator.Bottom = Height - 4;
        }
    }
}
