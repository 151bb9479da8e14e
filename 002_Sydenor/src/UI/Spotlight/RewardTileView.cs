/*
 * Renders a reward tile with a title, a translated info subtitle, a square reward image on the
 * right, a blurred copy of the same image as background, and a button labelled with the entity
 * name. Both the button and a click on the tile send the reward's deep link URL to the
 * DeepLinkProcessor, and an error toast appears when processing does not succeed. Initialize
 * creates the child views once. Set fills them from a RewardTileContainer and flags a layout pass,
 * and LayoutChildren places the image and button after the base layout.
 */
using Sydenor.Backend.Translation;
using System;
using Caliburn.Micro;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Spotlight.Content.Container;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace Sydenor.UI.Spotlight
{
    public class RewardTileView : AdvancedTileView, ISettableTile<RewardTileContainer>
    {
        private const float ButtonInset = 48;
        private const float TextMaxWidth = 540;
        private const float RewardImageSize = 440;
        private const float RewardInset = 20;

        private UICachedRawImageView rewardImage = null!;
        private SimpleButton deeplinkButton = null!;
        private DeepLinkProcessor deepLinkProcessor = null!;

        protected override LabelStyle TitleFontStyle => LabelStyles.Display60;
        /// <summary>
        /// Shadows the base Data with the typed container; reading it returns null when the base
        /// holds another type.
        /// </summary>
        public new RewardTileContainer? Data { get => base.Data as RewardTileContainer; set => base.Data = value; }

        protected override void Awake()
        {
            base.Awake();
            // Resolved once from the IoC container; the null-forgiving operator only silences the
            // compiler.
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>()!;
        }

        protected override void Initialize()
        {
            base.Initialize();

            rewardImage = UIRect.Create<UICachedRawImageView>(transform, nameof(rewardImage));
            rewardImage.FitIn = true;
            // Sibling index 1 draws the image after the child at index 0 and before the later
            // children.
            rewardImage.SetSiblingIndex(1);

            deeplinkButton = ButtonFactory.Design3.Create(transform, nameof(deeplinkButton), ButtonStyles.Notification.TeaserButton, null, Resources.Load<Sprite>("Images/Design3/Tiles/icon-chevron-right"));
            deeplinkButton.MaxWidth = TextMaxWidth;
            deeplinkButton.Label.OverflowMode = TextOverflowModes.Ellipsis;
            // Navigation mode None keeps controller or keyboard focus from moving onto the button.
            UINavigation.SetNavigation(deeplinkButton.ButtonComponent, UnityEngine.UI.Navigation.Mode.None);
            // backgroundImage comes from the base view; it is blurred because it shows the same
            // picture as the reward image.
            backgroundImage.Blurred = true;
        }

        public void Set(RewardTileContainer dataContainer, UnitSystem unitSystem)
        {
            Data = dataContainer;

            SetTitle(Data.Data.Title);
            SetSubtitle(I18n.Get("SpotlightRewardTileInfoLabel"));
            subtitleLabel.Color = Colors.Design3.Text.Muted;

            SetButton(Data.Data.DeeplinkUrl, Data.Data.EntityName);

            // The lambda reads Data at click time, so it follows any later Set, while SetButton
            // captures its URL when it is called.
            OnButtonClick = () => ProcessDeeplink(Data.Data.DeeplinkUrl);

            SetRewardImage(Data.Data.ImageUrl);
            SetBackgroundImage(Data.Data.ImageUrl);
            NeedsLayoutChildren = true;
        }

        private void SetRewardImage(string url)
        {
            // The Url is cleared and the image hidden first, so the previous picture is not shown
            // while the new one loads; the Loaded callback shows the image again once it arrives.
            rewardImage.Url = null;
            rewardImage.Active = false;
            rewardImage.Loaded = () =>
            {
                rewardImage.Active = true;
            };
            rewardImage.Url = url;
        }

        private void SetButton(string deeplinkUrl, string entityName)
        {
            deeplinkButton.Text = entityName;

            deeplinkButton.Action = () => ProcessDeeplink(deeplinkUrl);
        }

        private void ProcessDeeplink(string deeplinkUrl)
        {
            // new Uri throws UriFormatException for a malformed or relative string before the
            // processor is reached. success is a nullable bool, so a null processor or a false
            // result both show the toast.
            var success = deepLinkProcessor?.ProcessDeepLink(new Uri(deeplinkUrl));
            if (success != true)
            {
                new Toast(I18n.Get("OopsGeneralErrorMessage"), ToastStyle.Error).Show();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutRewardImage();
            LayoutButton();
        }

        protected override void LayoutTitleLabel()
        {
            // A fixed 60-unit line placed 280 from the top, starting at the base title inset.
            titleLabel.Height = 60;
            titleLabel.Width = TextMaxWidth;
            titleLabel.Left = TitleInset.x;
            titleLabel.Top = 280;
        }

        protected override void LayoutSubtitleLabel()
        {
            subtitleLabel.Height = 25;
            subtitleLabel.Width = TextMaxWidth;
            subtitleLabel.Left = TitleInset.x;
            // Bottom is set to Height - 96; for a 600-tall tile that is 504.
            subtitleLabel.Bottom = Height - 96;
        }

        protected void LayoutRewardImage()
        {
            // A 440-unit square, 20 units in from the right edge and centered vertically; in a
            // 1000 by 600 tile its right edge is at 980 and its center at 300.
            rewardImage.Height = rewardImage.Width = RewardImageSize;
            rewardImage.Right = Width - RewardInset;
            rewardImage.CenterY = Height * 0.5f;;
        }
        protected void LayoutButton()
        {
            // The button is first sized to its content, then pinned 48 units from the left and
            // from the bottom.
            deeplinkButton.SetPreferredSize();
            deeplinkButton.Left = ButtonInset;
            deeplinkButton.Bottom = Height - ButtonInset;
        }
    }
}
