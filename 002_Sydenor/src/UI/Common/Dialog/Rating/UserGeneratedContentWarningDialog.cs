/*
 * Shows a warning dialog with a title, message, a labelled toggle and one button. Closing it
 * through the button or escape hides the dialog and, if the toggle is on, saves a remote user
 * setting that turns the warning off. SetPreferredSize grows the base height by the toggle row
 * plus 40 units, and LayoutChildren places that row 40 units below the message with a 16-unit gap
 * between toggle and label, so both must change together.
 */
using Sydenor.Backend.Translation;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class UserGeneratedContentWarningDialog : Design3Dialog
    {
        /// <summary>
        /// Holds the toggle and label so they can be sized and centred as one row.
        /// </summary>
        private UIRect switchBox;
        private UISwitch toggle;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();

            SetTitle(I18n.Get("UserGeneratedContentWarningDialogTitle"));
            SetMessage(I18n.Get("UserGeneratedContentWarningDialogMessage"));
            
            switchBox = UIRect.Create<UIRect>(transform, "switchBox");
            toggle = ToggleFactory.Design3.Create(switchBox.transform, "toggle", SwitchStyles.Medium);
            label = LabelFactory.Design3.Create(switchBox.transform, 
                "label", 
                LabelStyles.Text24Bold,
                Consts.Colors.Design3.Text.Muted,
                I18n.Get("UserGeneratedContentWarningDialogToggle"));
            
            // This is the only added button, so Buttons[0] in UpdateNavigation refers to it.
            AddButton(I18n.Get("UserGeneratedContentWarningDialogButton"),
                DialogActionStyle.Default, Close);
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();

            var width = Width - Insets.leftRight;
            var toggleWidth = toggle.Width;
            
            // The label gets the content width minus the toggle and a 16-unit gap; for example
            // Width 600, insets 80 and toggle 100 give 404.
            var labelWidth = width - toggleWidth - 16f;
            var labelHeight = label.GetTrimmedSize(labelWidth).y;
            
            var containerHeight = Mathf.Max(toggle.Height, labelHeight);
            
            // The row height is the taller of toggle and wrapped label, plus 40 for the spacing
            // used in LayoutChildren.
            Height += containerHeight + 40f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
         
            var width = Width - Insets.leftRight;
            var toggleWidth = toggle.Width;
            
            var labelWidth = width - toggleWidth - 16f;
            // A label narrower than its space keeps its natural width; otherwise it is wrapped to
            // labelWidth.
            if(label.GetTrimmedSize().x < labelWidth)
                label.TrimSize();
            else
                label.TrimSize(labelWidth);
            
            // The box hugs its content, so centring it below centres the whole row rather than the
            // full dialog width.
            switchBox.Width = label.Width + toggleWidth + 16f;
            switchBox.Height = Mathf.Max(toggle.Height, label.Height);
            
            toggle.CenterY = switchBox.Height / 2;
            toggle.Left = 0;
            
            label.CenterY = toggle.CenterY;
            label.Right = switchBox.Width;
            
            switchBox.CenterX = Width / 2;
            switchBox.Top = messageLabel.Bottom + 40f;
        }

        public override void UpdateNavigation(UINavigation navigation)
        {
            var button = navigation.Add(Buttons[0].ButtonComponent);
            var toggleNode = navigation.Add(toggle.ToggleComponent);
            
            // Focus starts on the button; up moves to the toggle and down returns to the button.
            navigation.Default = button;
            
            button.Up(toggleNode);
            toggleNode.Down(button);
        }

        public override void OnEscape()
        {
            // Escape goes through the same Close path, so a switched-on toggle is saved here too.
            Close();
        }
        
        private void Close()
        {
            // The dialog is hidden before the setting is saved, and is hidden even when the toggle
            // is off.
            UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
            
            if (!toggle.IsOn)
                return;
            var userSettingsManager = IoC.Get<IUserSettingsManager>();

            // Nothing is saved if no settings manager is registered.
            userSettingsManager?.SaveRemoteSettings((s =>
            {
                var userSettilngsDataRemote = s;
                userSettilngsDataRemote.ShowUserGeneratedContentWarning = false;
            }));
        }
    }
}
