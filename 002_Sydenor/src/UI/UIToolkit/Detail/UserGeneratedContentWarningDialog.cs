/*
 * Warning dialog shown from its registered dialog asset. Both the continue button and Escape go
 * through HideDialog. HideDialog first stores the one-time flag in remote user settings, but only
 * if the toggle is checked, and then closes the dialog.
 */
using Sydenor.Backend.User;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class UserGeneratedContentWarningDialog : UitkDialog
    {
        private readonly Toggle dontShowAgainToggle;

        private readonly IUserSettingsManager userSettingsManager;

        public UserGeneratedContentWarningDialog()
        {
            // Root is a getter-only override, so it can only be assigned here in the constructor,
            // before the queries below run against it.
            Root = UitkScreensManager.Instance.GetDialogAsset<UserGeneratedContentWarningDialog>().CloneTree();
            dontShowAgainToggle = Root.AssertQ<Toggle>("Toggle");
            Root.AssertQ<Button>("ContinueButton").Clicked(HideDialog);
            // If the container returns no settings manager, the null-conditional call in
            // TrySaveValue skips the save and the dialog still closes.
            userSettingsManager = Caliburn.Micro.IoC.Get<IUserSettingsManager>();
        }

        public sealed override VisualElement Root { get; }

        public override void OnEscape() => HideDialog();

        private void HideDialog()
        {
            TrySaveValue();
            Close();
        }
        
        private void TrySaveValue()
        {
            // With the toggle unchecked nothing is written, so the stored flag keeps whatever
            // value it already had.
            if (dontShowAgainToggle.value == false)
                return;

            userSettingsManager?.SaveRemoteSettings(s =>
            {
                s.OneTimeFlags["user-generated-content-warning"] = true;
            });
        }
    }
}
