/*
 * Listens to a pace partner manager for group changes made outside the popup and shows a single
 * adjust popup with the current partners. Only one popup is live at a time, and the popup's
 * OnClose clears the reference so the next change opens a new one.
 */
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.PacePartnerRiders;

namespace Sydenor.UI.UIToolkit.Training.PacePartners
{
    public class PacePartnerObserver
    {
        private PacePartnerManager manager;
        private PacePartnerAdjustPopupScreen popupScreen;
        public PacePartnerObserver()
        {

        }

        public void SetTraining(IRealRiderTraining<BaseRouteRider> training, PacePartnerManager manager)
        {
            if (training == null || manager == null)
            {
                manager = null;
                return;
            }

            this.manager = manager;
            // The handler stays subscribed to this manager and fires on each external group
            // adjustment.
            manager.PacePartnersGroupAdjustedExternally += ShowPacePartnerAdjustedSummary;
        }

        private void ShowPacePartnerAdjustedSummary(bool increased)
        {
            // An open popup is refreshed in place, which also resets its auto-close timer, so
            // popups do not stack.
            if (popupScreen != null)
            {
                popupScreen.SetPartners(manager.GetPacePartners(), increased);
                return;
            }

            var topScreen = Screens.TopScreen;
            // The popup opens only while the route training screen is on top, and otherwise the
            // change is dropped without any notice.
            if (topScreen is not RouteTrainingScreen)
            {
                return;
            }

            popupScreen = Screens.Create<PacePartnerAdjustPopupScreen>();

            popupScreen.SetPartners(manager.GetPacePartners(), increased);
            // Clearing the field on close lets the next adjustment create and push a fresh popup.
            popupScreen.OnClose += () => popupScreen = null;

            Screens.Push(popupScreen);
        }
    }
}
