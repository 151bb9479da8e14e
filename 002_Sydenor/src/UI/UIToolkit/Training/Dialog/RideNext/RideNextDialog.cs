/*
 * Builds a dialog that offers to start the next ride, cloning its layout from the dialog asset and
 * filling a route tile from the view model's route. There are four exits: the end button, the
 * start button, escape and the timeout running out. Each one closes the dialog first and then runs
 * its callback. The start callback gets false when the button is pressed and true when the timeout
 * expires. The countdown runs only while the user is pedalling.
 */
using System;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Training.Dialog.RideNext;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Dialog.RideNext
{
    public class RideNextDialog : UitkDialog
    {
        /// <summary>
        /// This one value sets the timeout length and is also passed to the translated title, so
        /// the shown number always matches the real countdown.
        /// </summary>
        private const int TimeoutDurationSec = 30;
        
        private readonly TimeoutElement timeoutElement;
        private readonly Action endAction;

        public override VisualElement Root { get; }
        /// <summary>
        /// These properties hold the same delegates that are wired to the buttons, so other code
        /// can trigger a button's full effect without a click.
        /// </summary>
        public Action StartButtonClicked { get; }
        public Action EndButtonClicked { get; }
        
        public RideNextDialog(RideNextDialogViewModel viewModel, Action<bool> startNextRideAction, Action endAction)
        {
            var root = UitkScreensManager.Instance.GetDialogAsset<RideNextDialog>().CloneTree();
            Root = root;
            
            var titleLabel = root.Q<Label>("TitleLabel");
            var endButton = root.AssertQ<Button>("EndButton");
            var startButton = root.AssertQ<Button>("StartButton");
            
            var tile = new RouteTile(root.AssertQ("Tile"));
            timeoutElement = root.AssertQ<TimeoutElement>("TimeoutElement");

            EndButtonClicked = () => CloseAnd(endAction);
            endButton.Clicked(EndButtonClicked);

            StartButtonClicked = () => CloseAnd(() => startNextRideAction.Invoke(false));
            startButton.Clicked(StartButtonClicked);

            this.endAction = endAction;
            
            titleLabel.text = I18n.Get("RideNextDialogTitleLabel", TimeoutDurationSec).ToUpper();
            tile.Set(new RouteTileViewModel(viewModel.Route));
            
            timeoutElement.Set(TimeSpan.FromSeconds(TimeoutDurationSec), () => CloseAnd(() => startNextRideAction.Invoke(true)));
        }
        
        public void UserPedallingChanged(bool isPedalling)
        {
            if (isPedalling)
            {
                timeoutElement.Resume();
            }
            else
            {
                timeoutElement.Pause();
            }
        }

        /// <summary>
        /// Close runs before the callback, so the callback sees the dialog already closed. A null
        /// action only closes the dialog.
        /// </summary>
        private void CloseAnd(Action action)
        {
            Close();
            action?.Invoke();
        }

        public override void OnEscape()
        {
            CloseAnd(endAction);
        }
    }
}
