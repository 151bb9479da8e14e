using Caliburn.Micro;

namespace PeldaRia.Utils.Threading
{
    public static class EventAggregatorExtensions
    {
        /// <summary>
        /// Subscribes the handler from the UI thread, later if called from another thread.
        /// </summary>
        public static void SubscribeBeginOnUIThread(this IEventAggregator eventAggregator, object subscriber) =>
            Execute.BeginOnUIThread(() => eventAggregator.Subscribe(subscriber));
    }
}
