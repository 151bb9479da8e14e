/*
 * A screen that switches between a full-size loading view and a full-size error view. Awake adds
 * the controller, and Initialize then wires the error view's Retry to that controller's
 * LoadMandatoryData. This wiring relies on ScreenController already existing. Quit closes the
 * application.
 */
using Sydenor.UI.Workout.Common;
using Sydenor.Backend.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.MandatoryLoadingScreen
{
    public class MandatoryDataWaitingScreen 
        : BaseWorkoutScreen
    {
        private MandatoryDataLoadingView loadingView;
        protected MandatoryDataErrorView errorView;

        public MandatoryDataWaitingScreenController ScreenController { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            ScreenController = this.AddComponent<MandatoryDataWaitingScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The top bar is turned off for this screen.
            topBar.Active = false;

            // Loading
            loadingView = UIRect.Create<MandatoryDataLoadingView>(base.transform);
            loadingView.name = "loadingView";

            // Error
            errorView = UIRect.Create<MandatoryDataErrorView>(base.transform);
            errorView.name = "errorView";
            errorView.QuitAction = () => ApplicationUtils.Quit();
            // Retry runs the same load again, and the load switches back to the loading view
            // first.
            errorView.RetryAction = ScreenController.LoadMandatoryData;
            // The error view starts hidden, so the loading view is what shows first.
            errorView.Hidden = true;
        }

        /// <summary>
        /// Virtual so the navigation subclass can update focus whenever the visible view changes.
        /// </summary>
        public virtual void ShowLoading()
        {
            loadingView.Hidden = false;
            errorView.Hidden = true;
        }

        public virtual void ShowRetry()
        {
            loadingView.Hidden = true;
            errorView.Hidden = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Both views fill the screen and are toggled, not laid out next to each other.
            loadingView.Size = Size;
            errorView.Size = Size;
        }
    }
}
