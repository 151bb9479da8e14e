/*
 * Renders the main global challenge tile: the background image, challenge logo, registered user
 * count, a progress view and either a join button or a pill with the user's own contribution.
 * Awake attaches the control component that supplies the avatar URL and the registration call.
 * Initialize builds the children, wiring the join button to that call. Set fills them from the
 * container's view model and decides which bottom-right element is active. LayoutChildren sizes
 * and positions whichever elements are active.
 */
using System;
using Caliburn.Micro;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.GlobalChallenge.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Tiles
{
    public class GlobalChallengeTileView : AdvancedTileView, ISettableTile<GlobalChallengeTileContainer>
    {
        private GlobalChallengeTileControlComponent controlComponent;
        private TileTagView joinedTag;
        private SimpleButton joinButton;
        private GlobalChallengeTileProgressView progressView;
        private UIImageLabel registeredUsersLabel;
        private UIView userContributionBackground;
        private AvatarView avatarView;
        private UILabel contributedMetersLabel;
        private UILabel requiredMetersLabel;
        private UICachedRawImageView challengeLogo;
        
        public new GlobalChallengeTileContainer Data
        {
            get => base.Data as GlobalChallengeTileContainer;
            set => base.Data = value;
        }

        /// <summary>
        /// Initialize binds the join button to this component's method, so the component must exist
        /// before Initialize runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            controlComponent = this.AddComponent<GlobalChallengeTileControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            
            joinedTag = AddTag(
                "Images/Design3/Tiles/icon-tag-checkmark",
                I18n.Get("JoinedTag").ToUpper(),
                Colors.Design3.NonContextual.Eucalyptus.Default, 
                Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);
            
            joinButton = ButtonFactory.Design3.Create(
                transform,
                nameof(joinButton),
                ButtonStyles.Accent.Large,
                I18n.Get("ChallengeTileJoinButtonShort"),
                asyncAction: controlComponent.RegisterToChallengeAsync);

            progressView = UIRect.Create<GlobalChallengeTileProgressView>(transform);
            registeredUsersLabel = ImageLabelFactory.Design3.Create(
                transform,
                nameof(registeredUsersLabel),
                LabelStyles.Text24Bold,
                Resources.Load<Sprite>("Images/Design3/GlobalChallenge/Icons/icon-user-check"),
                Colors.Design3.Text.Default);

            userContributionBackground = UIRect.Create<UIView>(transform);
            userContributionBackground.BackgroundColor = Colors.Design3.Background.Canvas;
            userContributionBackground.SetCornerRadius(36);

            // The avatar and both meter labels are children of the contribution background, so
            // their positions are relative to the pill, not the tile.
            avatarView = UIRect.Create<AvatarView>(userContributionBackground.transform, nameof(avatarView));
            avatarView.BorderWidth = 0;
            avatarView.Size = new Vector2(56, 56);

            contributedMetersLabel = LabelFactory.Design3.Create(
                userContributionBackground.transform,
                nameof(contributedMetersLabel),
                LabelStyles.Text24Bold,
                Colors.Design3.Text.Accent);

            requiredMetersLabel = LabelFactory.Design3.Create(
                userContributionBackground.transform,
                nameof(requiredMetersLabel),
                LabelStyles.Text24Bold,
                Colors.Design3.Text.Muted);

            challengeLogo = UIRect.Create<UICachedRawImageView>(transform);
            challengeLogo.name = nameof(challengeLogo);
            challengeLogo.Color = Colors.Clear;
            // The logo and the base background image stay transparent until their images have
            // loaded.
            challengeLogo.Loaded += () => challengeLogo.Color = Colors.White;
            
            backgroundImage.Color = Colors.Clear;
            backgroundImage.Loaded += () => backgroundImage.Color = Colors.White;
            
            // Takes the join button out of directional UI navigation.
            UINavigation.SetNavigation(joinButton.ButtonComponent, UnityEngine.UI.Navigation.Mode.None);
        }

        /// <summary>
        /// Returns without changes when the container holds no view model. Otherwise the detail
        /// page always points at the global challenge page.
        /// </summary>
        public void Set(GlobalChallengeTileContainer dataContainer, UnitSystem unitSystem)
        {
            var data = dataContainer.Data;
            
            if (data == null)
                return;

            SetDetailPageAddress(DetailAddress.GlobalChallenge.Page);
            backgroundImage.Url = data.ImageUrl;
            challengeLogo.Url = data.LogoUrl;
            registeredUsersLabel.Text = data.RegisteredUsersCount.ToString();
            progressView.Set(data, unitSystem);

            // Stage icons are passed to the progress view only when the user has not joined or the
            // challenge is finished.
            if (!data.Joined || data.Finished)
                progressView.SetStages(data.Stages);

            joinedTag.Active = data.Joined;
            // This and the contribution pill below are exact opposites: the button shows when the
            // user has not joined or the challenge is finished, and the pill shows only when the
            // user has joined and it is still running. Both are anchored at the same bottom-right
            // spot.
            joinButton.Active = !data.Joined || data.Finished;

            // Once the challenge is finished, the button stops registering and instead raises the
            // tile's click handler, with text asking the user to check results.
            if (data.Finished)
            {
                joinButton.Text = I18n.Get("GlobalChallengeCheckResultsButton");
                joinButton.AsyncAction = null;
                joinButton.Action = () => OnButtonClick?.Invoke();
            }
            
            userContributionBackground.Active = data.Joined && !data.Finished;

            ShowParticipationProgress(data, unitSystem);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Fills the pill only for a joined, unfinished challenge. The contributed distance is
        /// converted to a number and printed with two decimals, e.g. 1234.5 becomes "1234.50". The
        /// required distance uses the unit-aware formatter.
        /// </summary>
        private void ShowParticipationProgress(GlobalChallengeViewModel challenge, UnitSystem unitSystem)
        {
            if (!challenge.Joined || challenge.Finished)
                return;
            
            avatarView.Url = controlComponent.AvatarUrl;
            var contributedMeters = Units.ConvertDistance(challenge.CurrentStageUserContributedMeters, unitSystem, true, Unit.Meter); 
            var requiredMeters = Units.FormatDistance(challenge.MetersPerTierToQualify, unitSystem);
            contributedMetersLabel.Text = $"{contributedMeters:0.00}";
            requiredMetersLabel.Text = " / " + requiredMeters;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            challengeLogo.Size = new Vector2(380, 170);
            challengeLogo.Left = 32;
            challengeLogo.Top = 80;
            
            // Width - 96 with a left edge of 48 leaves equal 48 px margins on both sides.
            progressView.Width = Width - 96;
            progressView.TrimHeight();
            progressView.Left = 24 * 2;
            progressView.Bottom = Height - 32 * 4;

            registeredUsersLabel.TrimSize();
            // Halves the icon's native size after TrimSize has sized the label.
            registeredUsersLabel.Image.Size = registeredUsersLabel.Image.NativeSize / 2;
            registeredUsersLabel.Left = 24 * 2;
            registeredUsersLabel.Bottom = Height - 24 * 2;
            
            LayoutUserContribution();
            LayoutJoinButton();
        }

        /// <summary>
        /// Skipped when the pill is inactive. Its width is the avatar plus both labels plus 56 px
        /// of padding. For example, labels 80 and 120 px wide next to the 56 px avatar give 312 by
        /// 72, and the 36 px corner radius turns it into a pill.
        /// </summary>
        private void LayoutUserContribution()
        {
            if (!userContributionBackground.Active)
                return;

            contributedMetersLabel.TrimSize();
            requiredMetersLabel.TrimSize();
            
            userContributionBackground.Size = new Vector2(avatarView.Width + contributedMetersLabel.Width + requiredMetersLabel.Width + 56, 72);

            avatarView.Left = 8;
            avatarView.CenterY = userContributionBackground.Height / 2;
            
            // The avatar sits 8 px in from the left, the contributed label 24 px after it, and the
            // required label directly after that, so "1234.50 / 5 km" reads as one line.
            contributedMetersLabel.Left = avatarView.Right + 24;
            contributedMetersLabel.CenterY = avatarView.CenterY;
            
            requiredMetersLabel.Left = contributedMetersLabel.Right;
            requiredMetersLabel.CenterY = contributedMetersLabel.CenterY;

            userContributionBackground.Bottom = Height - 32;
            userContributionBackground.Right = Width - 48;
        }

        /// <summary>
        /// Skipped when the button is hidden. Otherwise it is sized to its content and takes the
        /// same bottom-right anchor as the pill.
        /// </summary>
        private void LayoutJoinButton()
        {
            if (!joinButton.Active)
                return;

            joinButton.SetPreferredSize();
            joinButton.Right = Width - 48;
            joinButton.Bottom = Height - 32;
        }
    }
}
