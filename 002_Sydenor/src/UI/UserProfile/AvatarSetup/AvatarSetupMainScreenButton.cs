/*
 * A 72-high row in the avatar setup list. The category title sits on the left, while the chosen
 * item name, an optional color swatch and a chevron or lock icon are right-aligned from the far
 * edge. Set binds the category and the click action, SetContent shows the current choice and lock
 * state and lays the row out again, and a click passes the category Id and title to the action.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI;
using TMPro;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenButton : UIButton
    {
        /// <summary>
        /// Shared by the arrow and lock icons, which occupy the same spot, so the name label's
        /// position does not change when one replaces the other.
        /// </summary>
        private static readonly Vector2 IconSize = new Vector2(40, 40);

        private const float HorizontalInsetLeft = 24;
        private const float HorizontalInsetRight = 32;
        private const float HorizontalSpacing = 16;
        
        public string AvatarCategoryId { get; private set; }

        private UIRawImage arrowImage;
        private UIRawImage lockImage;

        private UILabel itemTypeLabel;
        private UILabel itemNameLabel;

        private UIView colorIcon;

        private Action<string, string> selectAction;

        protected override void Initialize()
        {
            base.Initialize();

            Height = 72;

            itemTypeLabel = LabelFactory.Design3.Create(
                transform,
                name: "itemTypeLabel",
                style: LabelStyles.Text24,
                color: Colors.Design3.Text.Muted);            
            
            itemTypeLabel.OverflowMode = TextOverflowModes.Truncate;

            itemNameLabel = LabelFactory.Design3.Create(
                transform,
                name: "itemNameLabel",
                style: LabelStyles.Text24,
                color: Colors.Design3.Text.Default);
            
            itemNameLabel.OverflowMode = TextOverflowModes.Truncate;

            BackgroundColor = Colors.Design3.Background.Canvas;

            colorIcon = UIRect.Create<UIView>(transform);
            colorIcon.Size = new Vector2(32, 32);
            // A radius of half the 32 side makes the swatch a circle.
            colorIcon.SetCornerRadius(16);
            colorIcon.BorderWidth = 4;
            colorIcon.BorderColor = Colors.White40;

            arrowImage = UIRect.Create<UIRawImage>(transform, name: "arrowImage");
            arrowImage.Texture = Resources.Load<Texture>("Images/Design3/Tiles/icon-chevron-right");
            arrowImage.Size = IconSize;

            lockImage = UIRect.Create<UIRawImage>(transform, name: "lockImage");
            lockImage.Texture = Resources.Load<Texture>("Images/Design3/Tiles/icon-lock");
            lockImage.Color = Colors.Design3.Icon.Inactive;
            lockImage.Size = IconSize;

            // selectAction is read at click time, so Set may bind it after Initialize; the second
            // argument is the title that Set put on the type label.
            OnClick.AddListener(() => { selectAction?.Invoke(AvatarCategoryId, itemTypeLabel.Text); });

            AddComponent<MouseOverPointer>();
        }

        public void Set(Action<string, string> action, string id, string title)
        {
            this.selectAction = action;
            AvatarCategoryId = id;
            itemTypeLabel.Text = title;
            itemTypeLabel.TrimSize();
        }

        public void SetContent(string chosenItemName, bool allowsColorChange, Color color, bool locked)
        {
            if (locked)
            {
                // Locked rows cannot be clicked; the canvas color at 0.48 alpha greys the
                // background, and the lock icon replaces the chevron.
                Interactable = false;
                var greyed = Colors.Design3.Background.Canvas;
                greyed.a = 0.48f;
                BackgroundColor = greyed;

                itemNameLabel.Color = Colors.Design3.Text.Subtle;
                itemTypeLabel.Color = Colors.Design3.Text.Subtle;

                lockImage.Hidden = false;
                arrowImage.Hidden = true;
            }
            else
            {
                // Restores every value the locked branch changes, so a row can switch back and
                // forth.
                Interactable = true;
                BackgroundColor = Colors.Design3.Background.Canvas;

                itemNameLabel.Color = Colors.Design3.Text.Default;
                itemTypeLabel.Color = Colors.Design3.Text.Muted;

                lockImage.Hidden = true;
                arrowImage.Hidden = false;
            }

            if (allowsColorChange)
            {
                colorIcon.BackgroundColor = color;
                colorIcon.Hidden = false;
            }
            else
            {
                colorIcon.Hidden = true;
            }

            // Layout runs right away because TrimSize changes the label width, and the swatch is
            // positioned from the label's left edge.
            itemNameLabel.Text = chosenItemName;
            itemNameLabel.TrimSize();
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            arrowImage.Right = Width - HorizontalInsetRight;
            lockImage.Right = Width - HorizontalInsetRight;

            itemTypeLabel.Left = HorizontalInsetLeft;

            // Right edges are chained from the far side: with Width 600, the arrow ends at 568 and
            // starts at 528, the name ends at 496, and a 120-wide name puts the swatch's right
            // edge at 376 - 16 = 360.
            itemNameLabel.Right = arrowImage.Left - HorizontalInsetRight;

            colorIcon.Right = itemNameLabel.Left - HorizontalSpacing;

            itemTypeLabel.CenterY = itemNameLabel.CenterY = lockImage.CenterY = arrowImage.CenterY = colorIcon.CenterY = Height * 0.5f;
        }
    }
}
