/*
 * Adds directional navigation to the waiting screen so that the Quit and Retry buttons can be
 * reached and moved between with Left and Right. Selection is cleared while loading.
 */
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.MandatoryLoadingScreen
{
    public class MandatoryDataWaitingScreenWithNavigation 
        : MandatoryDataWaitingScreen
    {
        private UINavigation navigation;
        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            // Builds the Quit/Retry graph once at start, although the error view is still hidden.
            UpdateNavigation();
        }

        public override void ShowLoading()
        {
            base.ShowLoading();
            // The buttons are hidden while loading, so focus and the default node are dropped.
            navigation.Deselect();
            navigation.Default = null;
        }

        public override void ShowRetry()
        {
            base.ShowRetry();
            // Rebuilds the graph whenever the error view is shown again, with Quit as the default.
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            navigation.Clear();
            Node quit = navigation.Add(errorView.QuitButton.ButtonComponent);
            Node retry = navigation.Add(errorView.RetryButton.ButtonComponent);
            quit.Right(retry);
            retry.Left(quit);
            navigation.Default = quit;
            navigation.UpdateTopology();
        }
    }
}
