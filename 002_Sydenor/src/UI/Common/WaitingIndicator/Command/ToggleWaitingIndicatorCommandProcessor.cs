/*
 * Handles show and hide commands for a waiting indicator over the current top screen. A show
 * command removes any existing indicator and disables the screen's navigation. It then creates the
 * indicator over that screen with the command's label and cancel action. When a cancel action
 * exists, the indicator gets its own navigation focused on the cancel button. A hide command
 * re-enables navigation on the screen the indicator was shown on, falling back to the top screen,
 * and destroys the indicator.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.WaitingIndicator.Command
{
	public class ToggleWaitingIndicatorCommandProcessor : AppCommandProcessorBase<BaseWaitingIndicatorCommand>
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

		private UIWaitingIndicatorView waitingIndicator;

		private BaseScreen indicatorScreen;

		public override void Process(BaseWaitingIndicatorCommand command)
		{
			if (!IsSupported(command))
			{
				// The switch below throws too, so a command that passes IsSupported but is neither
				// show nor hide still fails.
				throw new Backend.Sys.AppCommand.Exception.AppCommandNotSupportedException(command, this);
			}

			var screen = ScreenSystem.Screens.TopScreen;

			// With no top screen the command is dropped with a warning. A hide in this case leaves
			// any existing indicator in place.
			if (screen == null)
			{
				Log.Warn($"Unable to process dialog command: No capable screen found!");
				return;
			}

            switch (command)
            {
                case ShowWaitingIndicatorCommand showWaitingIndicatorCommand:
                    ProcessShowCommand(screen, showWaitingIndicatorCommand);
                    break;
                case HideWaitingIndicatorCommand:
                    ProcessHideCommand(screen);
                    break;
                default:
                    throw new Backend.Sys.AppCommand.Exception.AppCommandNotSupportedException(command, this);
            }
		}

        private void ProcessShowCommand(IScreen topScreen, ShowWaitingIndicatorCommand showCommand)
        {
            if (waitingIndicator != null)
            {
                // Hiding first re-enables the previous screen's navigation, so each disable is
                // paired with an enable before the next disable.
                ProcessHideCommand(topScreen);
            }

            // If the top screen is not a BaseScreen, no indicator is shown, though any earlier one
            // has already been removed.
            if (topScreen is BaseScreen screen)
            {
                UINavigationToggler.TryDisableScreenNavigation(screen);
                indicatorScreen = screen;
                waitingIndicator = UIRect.Create<UIWaitingIndicatorView>();

                waitingIndicator.SetTarget(screen);
                waitingIndicator.SetLabel(showCommand.ProgressLabelText);
                waitingIndicator.Scale = Vector3.one;

                // As last sibling the indicator draws above its siblings.
                waitingIndicator.SetAsLastSibling();

                TryAddNavigation(waitingIndicator, showCommand.CancelAction);

                waitingIndicator.Show(showCommand.CancelAction);
            }
        }

        private void ProcessHideCommand(IScreen topScreen)
        {
            // The remembered screen is preferred, so navigation is re-enabled where it was
            // disabled even if another screen is now on top.
            IScreen target = indicatorScreen != null ? indicatorScreen : topScreen;
            if (target is BaseScreen screen)
            {
                UINavigationToggler.TryEnableScreenNavigation(screen);
            }

            if (waitingIndicator != null)
            {
                Object.Destroy(waitingIndicator.gameObject);
            }
            // The fields are cleared even when no indicator existed. A hide without a show
            // therefore only re-enables navigation on the top screen.
            waitingIndicator = null;
            indicatorScreen = null;
        }

        private static void TryAddNavigation(UIWaitingIndicatorView waitingIndicator, UnityAction cancelAction)
        {
            if (cancelAction == null)
            {
                // Without a cancel action no navigation component is added to the indicator.
                return;
            }

            var nav = waitingIndicator.AddComponent<UINavigation>();
            nav.Default = nav.Add(waitingIndicator.CancelButton.ButtonComponent);
            nav.UpdateTopology();
        }
	}
}
