using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;

/// <summary>
/// The change listener is handling the receipt of contents databus messages and processes the cache invalidation.
/// This is only necessary because the backend still holds some content from the predecessor and uses it. The plan for that is to remove all old content access.
/// </summary>
namespace Sydenor.Backend.ContentProvider
{
    [System.Obsolete("Should be completely removed and content updates should be handled by BFF and nRTC, before FTP test setting has to be resolved.")]
    public class ContentChangeListener : EventAggregatorSubscriber
        , Caliburn.Micro.IHandle<TestTargetFtpChangedMessage>
    {
        public ContentChangeListener() : base(null, true)
        {
        }

        /// <summary>
        /// Publishes nothing when no messenger is set, because the null-conditional call skips the
        /// publish.
        /// </summary>
        private void PublishContainerUpdateMessage(params IAddressable[] addressesToSend)
        {
            foreach (var ad in addressesToSend)
            {
                // WithCacheOmit sets the flag on the shared address instance and returns that same
                // object, so the flag stays set on it after this message is sent.
                messenger?.PublishOnBackgroundThread(new ContainerUpdatedMessage(ad.WithCacheOmit()));
            }
        }

        /// <summary>
        /// A change of the test power target can change what the workout detail views show, so each
        /// of their three containers gets its own update message.
        /// </summary>
        void Caliburn.Micro.IHandle<TestTargetFtpChangedMessage>.Handle(TestTargetFtpChangedMessage message)
        {
            // A null message is ignored and nothing is published.
            if (message == null) return;
            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Workout.ActionButtons);
            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Workout.Graph);
            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Workout.DataTable);
        }
    }
}
