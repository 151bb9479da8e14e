using Caliburn.Micro;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A component holding the logic of the view on the same game object; one that handles messages is subscribed to them.
    /// </summary>
    public class ViewController : MonoBehaviourWithLog
    {
        private IEventAggregator eventAggregator;

        /// <summary>
        /// The app's messenger; subclasses may set another one.
        /// </summary>
        protected IEventAggregator messenger
        {
            get => eventAggregator ??= IoC.Get<IEventAggregator>();
            set => eventAggregator = value;
        }

        /// <summary>
        /// A controller that handles messages gets them from the messenger, on the UI thread, until it is destroyed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (this is IHandle)
                messenger?.SubscribeBeginOnUIThread(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            messenger?.Unsubscribe(this);
        }

        public T AddComponent<T>() where T : UnityEngine.Component => gameObject.AddComponent<T>();
    }
}
