using ArApp.Bff.Client;
using Sydenor.UI.Training.Loading;

namespace Sydenor.Backend.LoadingScreens
{
    /// <summary>
    /// Picks the training loading screen's content (image url, localized description) for a
    /// content type. The loading-screens BFF client serves no content, so it gives none and the
    /// screen shows its own fallback picture and text.
    /// </summary>
    public class LoadingScreenManager
    {
        private readonly IBffLoadingScreensClient client;

        public LoadingScreenManager(IBffLoadingScreensClient client)
        {
            this.client = client;
        }

        public (string, string) GetRandomIdTuple(TrainingLoadingScreenContentType contentType) => (null, null);
    }
}
