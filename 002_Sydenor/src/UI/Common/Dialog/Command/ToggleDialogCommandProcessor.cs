/*
 * Handles show and hide dialog commands by passing them to the top legacy screen, which shows and
 * hides the dialog. When the top screen is not a BaseScreen, the processor first pushes an
 * EmptyScreen. It then waits for the end of the frame and runs the same command again, so the
 * dialog has a legacy screen to sit on. The pushed screen is kept in a field so that the next hide
 * command can pop it again.
 */
using System.Collections;
using NLog;
using Sydenor.Backend.Sys.AppCommand.Exception;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Command
{
    public class ToggleDialogCommandProcessor : AppCommandProcessorBase<DialogCommand>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Holds the screen pushed for a dialog shown over a non-legacy screen; it is null when no
        /// such screen is pending removal.
        /// </summary>
        private EmptyScreen emptyScreen;

        public override void Process(DialogCommand command)
        {
            if (!IsSupported(command))
                throw new AppCommandNotSupportedException(command, this);

            // The cast yields null both for a UI Toolkit screen and for an empty stack, so both
            // cases take the push-and-retry path.
            var topScreen = ScreenSystem.Screens.TopScreen as BaseScreen;
            // We can open dialogs on UI Toolkit screens, but in this case, we have to add an empty BaseScreen (Legacy UI)
            // so that, we could show a dialog over it
            if (topScreen == null)
            {
                emptyScreen = UIRect.Create<EmptyScreen>();
                ScreenSystem.Screens.Push(emptyScreen);
                Log.Warn("Trying to show legacy dialog over UITK screen, empty screen pushed below.");
                // Wait for new screen to load, so showing the dialog will work properly
                emptyScreen.StartCoroutine(WaitForEndOfFrame(() => Process(command)));
                return;
            }

            // This check comes after the screen check, so an empty screen can be pushed even for a
            // command whose dialog is null.
            if (command?.Dialog == null)
            {
                Log.Warn("Unable to process dialog command: The dialog to toggle cannot be null!");
                return;
            }

            switch (command)
            {
                case ShowDialogCommand showDialogCommand:
                    ShowDialog(showDialogCommand, topScreen);
                    break;

                case HideDialogCommand hideDialogCommand:
                    HideDialog(hideDialogCommand, topScreen);
                    break;

                default:
                    throw new AppCommandNotSupportedException(command, this);
            }
        }

        private IEnumerator WaitForEndOfFrame(System.Action callback)
        {
            yield return new WaitForEndOfFrame();
            callback?.Invoke();
        }

        #region Private methods

        private void ShowDialog(ShowDialogCommand showDialogCommand, BaseScreen topScreen)
        {
            topScreen.ShowDialog(showDialogCommand.Dialog, showDialogCommand.Completed);
        }

        private void HideDialog(HideDialogCommand hideDialogCommand, BaseScreen topScreen)
        {
            topScreen.HideDialog(hideDialogCommand.Dialog, hideDialogCommand.Completed);

            // The empty screen is popped after any hide command, not only the hide for the dialog
            // shown over it; clearing the field lets a later show push a new one.
            if (emptyScreen)
                ScreenSystem.Screens.Pop(emptyScreen, true);

            emptyScreen = null;
        }

        #endregion
    }
}
