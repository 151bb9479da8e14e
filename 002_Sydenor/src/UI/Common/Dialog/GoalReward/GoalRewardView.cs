/*
 * Shows a full-screen reward: sunbeams behind an icon or a downloaded image, with a label below. A
 * coin or experience reward shows a sprite and "+amount". A garage-item reward shows an image from
 * a URL, a title, and two buttons that dispatch a HideDialogCommand for this view. The continue
 * button only hides the view; the equip button also opens the garage deep link first. Sizes and
 * offsets are written for a 1080-high parent and scaled by ParentSize.y / 1080.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.GoalReward
{
    public class GoalRewardView : UIView, INavigableDialog
    {
        private const string CoinImagePath = "Images/Design3/QuestLog/coin";
        private const string XpImagePath = "Images/Design3/QuestLog/xp";

        /// <summary>
        /// Icon edge for coin and experience sprites, in 1080-high units.
        /// </summary>
        private const float IconSize = 240f;
        /// <summary>
        /// Image edge for garage items, in 1080-high units.
        /// </summary>
        private const float ImageSize = 360f;

        #region UI Views

        private SunbeamsView sunBeamsBackground;
        private UIImage icon;
        private UICachedRawImageView rewardImage;
        private UILabel rewardLabel;
        private UIButton continueButton;
        private UIButton equipButton;

        #endregion

        /// <summary>
        /// Runs when the view is destroyed, not when it is hidden, so it fires however the dialog
        /// goes away.
        /// </summary>
        private Action callback;

        protected override void Initialize()
        {
            base.Initialize();

            sunBeamsBackground = Create<SunbeamsView>(transform);
            sunBeamsBackground.name = "sunBeamsBackground";
            sunBeamsBackground.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            icon = Create<UIImage>(transform);
            icon.name = "icon";

            rewardImage = Create<UICachedRawImageView>(transform);
            rewardImage.name = "rewardImage";

            rewardLabel = LabelFactory.Design3.Create(transform, "rewardLabel", LabelStyles.Text120,
                Colors.Design3.Text.Accent);

            // Gives a fresh view the coin look until one of the Set overloads changes it.
            SetViewsByTypeOfReward(RewardType.Coin);
        }
        
        /// <summary>
        /// Used for coin and experience rewards; for example, amount 50 shows "+50".
        /// </summary>
        public void Set(int amount, Action callback = null, RewardType rewardType = RewardType.Coin)
        {
            this.callback = callback;
            SetViewsByTypeOfReward(rewardType);
            rewardLabel.Text = $"+{amount}";
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Switches the label to the larger default-coloured style, because a garage title is text
        /// rather than a number.
        /// </summary>
        public void Set(string rewardImageUrl, string rewardTitle, Action callback)
        {
            this.callback = callback;
            SetViewsByTypeOfReward(RewardType.GarageItem);
            
            rewardImage.Url = rewardImageUrl;
            LabelFactory.Design3.Style(rewardLabel, LabelStyles.Display96, Colors.Design3.Text.Default);
            rewardLabel.Text = rewardTitle;

            NeedsLayoutChildren = true;
        }

        private void SetViewsByTypeOfReward(RewardType rewardType)
        {
            // The buttons exist only for garage items; the coin and experience paths leave both
            // fields null, so layout and navigation skip them.
            if (rewardType == RewardType.GarageItem)
            {
                continueButton = ButtonFactory.Design3.Create(transform, "continueButton", ButtonStyles.Accent.Large,
                    I18n.General.Get("continueButton"),
                    onClick: () =>
                    {
                        UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
                    });
                
                equipButton = ButtonFactory.Design3.Create(transform, "equipButton", ButtonStyles.Secondary.Large,
                    I18n.Get("questLogPersonalizeAvatar"),
                    onClick: () =>
                    {
                        IoC.Get<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://show-garage"));
                        UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
                    });
                
                icon.Active = false;
                rewardImage.Active = true;
            }
            else
            {
                icon.Active = true;
                rewardImage.Active = false;
                // Every reward type except Coin, in practice Experience, gets the XP sprite and
                // the eucalyptus label colour.
                icon.Sprite = Resources.Load<Sprite>(rewardType == RewardType.Coin ? CoinImagePath : XpImagePath);
                rewardLabel.Color = rewardType == RewardType.Coin ? Colors.Design3.Text.Accent : Colors.Design3.NonContextual.Eucalyptus.Default;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            callback?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The view fills its parent, so every position below is relative to the whole screen.
            Size = ParentSize;

            // SunBeams
            float sunBeamsSize = 800f * ParentSize.y / 1080f;

            sunBeamsBackground.Size = new Vector2(sunBeamsSize, sunBeamsSize);
            sunBeamsBackground.Position = Size / 2f;

            // Icon
            float iconSize = (icon.Active ? IconSize : ImageSize) * ParentSize.y / 1080f;
            UIRect iconComponent = icon.Active ? icon : rewardImage;
            iconComponent.Size = new Vector2(iconSize, iconSize);
            iconComponent.Top = (icon.Active ? 344 : 224) * ParentSize.y / 1080f;
            iconComponent.CenterX = Width / 2f;

            // Text
            rewardLabel.TrimSize();
            rewardLabel.CenterX = Width / 2f;
            // The label sits 8 units under whichever visual is showing, after TrimSize has fitted
            // it to its text.
            rewardLabel.Top = iconComponent.Bottom + 8f;
            
            // Buttons
            if (continueButton != null && equipButton != null)
            {
                continueButton.SetPreferredWidth();
                equipButton.SetPreferredWidth();
                
                // The two buttons are centred as one row with a 24-unit gap; widths of 300 and 260
                // give a row 584 wide, starting at (Width - 584) / 2.
                float buttonsWidth = continueButton.Width + equipButton.Width + 24;
                continueButton.Left = (Width - buttonsWidth) / 2;
                continueButton.Top = rewardLabel.Bottom + 40;
                
                equipButton.Left = continueButton.Right + 24;
                equipButton.Top = continueButton.Top;
            }
        }
        
        /// <summary>
        /// Only garage-item views have buttons to navigate; continue gets the default focus, and
        /// left and right move between the two buttons.
        /// </summary>
        public void UpdateNavigation(UINavigation navigation)
        {
            if (continueButton == null && equipButton == null)
                return;
            
            Node continueNode = navigation.Add(continueButton.ButtonComponent);
            Node equipNode = navigation.Add(equipButton.ButtonComponent);

            continueNode.Right(equipNode);
            equipNode.Left(continueNode);
            
            navigation.Default = continueNode;
        }

        public enum RewardType
        {
            Coin,
            Experience,
            GarageItem
        }
    }
}
