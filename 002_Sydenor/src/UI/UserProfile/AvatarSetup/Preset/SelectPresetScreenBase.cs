/*
 * Preset selection screen built on the generic part-setup screen. Its controller is a
 * SelectPresetScreenController, which receives list selections and restore clicks. Initialize adds
 * a restore button inside the avatar view once the base has created that view. The controller's
 * UpdateRestoreButton calls toggle the button's visibility.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
    public class SelectPresetScreenBase : BaseAvatarPartSetupScreen<AvatarPresetData>
    {
        protected UIButton restoreButton;

        protected override BaseAvatarPartSetupScreenController<AvatarPresetData> CreateController()
        {
            return AddComponent<SelectPresetScreenController>();
        }

        /// <summary>
        /// This casts the base controller; it is null if CreateController were changed to return
        /// another type.
        /// </summary>
        public new SelectPresetScreenController Controller => base.Controller as SelectPresetScreenController;

        public override string DisplayName => I18n.Other.Get("userProfileModelSetupPresetTitle").ToUpper();

        protected override string SelectedItemText => I18n.Other.Get("avatarSetupLabelWearing");

        protected override AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new AnalyticsComponentButtonId(
                "SelectPreset_SelectItem",
                "SelectPresetScreenBase_ContentListView"
            );
        }

        /// <summary>
        /// section is ignored. An empty string is returned when Data is missing, the row is past
        /// the end, or the entry is null.
        /// </summary>
        protected override string GetSelectedItemContentId(int section, int rowIndex)
        {
            if (Data == null || Data.Count <= rowIndex)
            {
                return string.Empty;
            }

            return Data[rowIndex]?.Id ?? string.Empty;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The button is a child of avatarView, so it moves and hides together with the avatar
            // preview.
            restoreButton = ButtonFactory.Workouts.CreateBlack(avatarView.transform, I18n.Other.Get("presetRestoreDefaultsButton"));
            restoreButton.name = nameof(restoreButton);
            restoreButton.OnClick.AddListener(Controller.RestorePreset);

            InitListViewAnalytics();
        }

        protected override void OnTryAgainButtonClick()
        {
            base.OnTryAgainButtonClick();
        }

        public void UpdateRestoreButton(bool show)
        {
            // While the button is not yet created, the call does nothing.
            if (restoreButton == null) return;

            restoreButton.Active = show;
        }

        public override void OnItemSelected(int section, int row)
        {
            base.OnItemSelected(section, row);

            if (Data != null)
            {
                var model = Data[row];
                Controller.SetPreset(model);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            restoreButton.SetPreferredWidth();
            restoreButton.CenterX = avatarView.Width / 2;
            // The coordinates are relative to avatarView: the button is centred horizontally, with
            // its bottom 40 units above the avatar view's bottom.
            restoreButton.Bottom = avatarView.Height - 40;
        }
    }
}
