/*
 * A tertiary-styled button with a round badge beside its icon and label that shows how many ride
 * settings are in effect for a route. Initialize builds the badge hidden. UpdateSettings awaits
 * GetChangedSettingsCount, writes the number, shows the badge only when it is above zero and asks
 * for a relayout. The custom HorizontalSize and HorizontalLayout delegates read the badge's Active
 * flag, so the button gets one gap plus the badge width wider only while the badge shows.
 */
using Sydenor.Backend.Translation;
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Route.Content.Widgets
{
    public class RideSettingsButton : SimpleButton
    {
        /// <summary>
        /// Badge width and height; half of it is the corner radius, which makes the badge a circle.
        /// </summary>
        private const float SettingsCountSize = 40;

        private UIView settingsCountBackground;
        private UILabel settingsCountLabel;
        
        /// <summary>
        /// Invoked after each count update so the owner can lay itself out again around the
        /// button's new width.
        /// </summary>
        public Action NeedsLayout { get; set; }

        private VirtualPartnerManager virtualPartnerManager;
        private IUserSettingsManager userSettingsManager;
        private IFeatureFlagManager featureFlagManager;

        protected override void Awake()
        {
            base.Awake();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();
            virtualPartnerManager = IoC.Get<VirtualPartnerManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ButtonFactory.Design3.Style(
                this,
                ButtonStyles.Tertiary.XLarge.With(height: 48));

            Text = I18n.Get("RouteDetailRideSettings");
            Icon = Resources.Load<Sprite>("Images/Design3/icon-settings-controls");
            
            // Custom size and layout delegates replace the defaults so that the badge is part of
            // the width calculation.
            ButtonLayout = new SimpleButtonLayout(HorizontalLayout, HorizontalSize);

            settingsCountBackground = UIRect.Create<UIView>(transform, nameof(settingsCountBackground));
            settingsCountBackground.BackgroundColor = Colors.Design3.Background.Inset;
            settingsCountBackground.SetCornerRadius(SettingsCountSize / 2f);
            settingsCountBackground.Size = new Vector2(SettingsCountSize, SettingsCountSize);
            // Stays hidden until UpdateSettings finds a count above zero.
            settingsCountBackground.Active = false;

            settingsCountLabel = LabelFactory.Design3.Create(
                settingsCountBackground.transform, nameof(settingsCountLabel),
                LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            settingsCountLabel.Text = "0";
        }
        
        public async Task UpdateSettings(int routeId)
        {
            var count = await GetChangedSettingsCount(routeId);

            // The load is awaited, so the button may already be destroyed when it finishes; in
            // that case its views are not touched.
            if (IsDestroyed())
                return;

            settingsCountLabel.Text = count.ToString();
            settingsCountBackground.Active = count > 0;
            // Showing or hiding the badge changes the width, so both the children and the owner
            // need a new layout pass.
            NeedsLayoutChildren = true;
            NeedsLayout?.Invoke();
        }

        /// <summary>
        /// Counts each of five settings as 0 or 1, so the result is between 0 and 5. Example: two
        /// chosen virtual partners, no ghost riders, time-trial mode, PB mode on with a stored
        /// personal best and AI buddy off give 1 + 0 + 0 + 1 + 0 = 2.
        /// </summary>
        private async Task<int> GetChangedSettingsCount(int routeId)
        {
            var localSettings = userSettingsManager.GetLocalSettings();
            var remoteSettings = userSettingsManager.GetRemoteSettings();
            var hasPersonalBestVP = await virtualPartnerManager.LoadPersonalBest(routeId) is not null;
            var chosenVPCount = virtualPartnerManager.LoadChosenVirtualPartners(routeId).Count;
            var ghostRidersNumber = localSettings.GhostRiderCount;
            // Time trial forces the reality level to 1, which counts as unchanged, so the remote
            // reality level adds to the count only outside time trial.
            var realityLevel =
                localSettings.PreferredRideMode == RideMode.TimeTrial ? 1f : remoteSettings.RealityLevel;
            var isPbModeActive = localSettings.PersonalBestVirtualRider;
            var isEtaGhostRidersActive =
                localSettings.AIBuddyMode != EtaRidersDifficulty.Off && featureFlagManager.GetBool(FeatureFlag.AIBuddy);
            // Personal-best mode counts only when a personal best actually exists for this route.
            return (chosenVPCount > 0 ? 1 : 0)
                   + (ghostRidersNumber > 0 ? 1 : 0)
                   + (realityLevel != 1f ? 1 : 0)
                   + (isPbModeActive && hasPersonalBestVP ? 1 : 0)
                   + (isEtaGhostRidersActive ? 1 : 0);
        }
        
        private Vector2 HorizontalSize(SimpleButton button, UIImage image, UILabel label)
        {
            // Width is the insets plus icon, gap and trimmed label, plus one gap and the badge
            // while it shows, clamped between MinWidth and CorrectMaxWidth. Height stays the
            // button height.
            var settingsCountOffset = settingsCountBackground.Active ? button.Space + SettingsCountSize : 0f;
            return new Vector2(
                Mathf.Clamp(
                    button.LeftInset + button.RightInset + image.Width + button.Space + label.GetTrimmedSize().x + settingsCountOffset,
                    button.MinWidth, button.CorrectMaxWidth),
                button.Height);
        }

        private void HorizontalLayout(SimpleButton button, UIImage image, UILabel label)
        {
            var settingsCountOffset = settingsCountBackground.Active ? button.Space + SettingsCountSize : 0f;
            // Width left for the icon and label after the insets and the badge slot are taken out.
            var buttonContentWidth = button.Width - button.LeftInset - button.RightInset - settingsCountOffset;

            // The label is trimmed first so that label.Width is the text width the centring below
            // uses.
            label.TrimSize();
            var contentWidth = label.Width + button.Space + image.Width;
            // Centres the icon, gap and label inside that width; the badge then follows one gap
            // after the label.
            var leftInset = (buttonContentWidth - contentWidth) / 2f;
            
            image.CenterY = button.Height / 2f;
            label.CenterY = button.Height / 2f;
            
            image.Left = button.LeftInset + leftInset;
            label.Left = image.Right + button.Space;
            
            if (settingsCountBackground.Active)
            {
                settingsCountBackground.Left = label.Right + button.Space;
                settingsCountBackground.CenterY = image.CenterY;
                settingsCountLabel.TrimWidth();
                // The count label is a child of the badge, so it is centred in the badge's own
                // coordinates.
                settingsCountLabel.Center = settingsCountBackground.Size / 2f;
            }
        }
    }
}
