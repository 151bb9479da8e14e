using Caliburn.Micro;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A component holding the logic of the view on the same game object.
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

        public T AddComponent<T>() where T : UnityEngine.Component => gameObject.AddComponent<T>();

        /// <summary>
        /// A controller that handles messages (IHandle) takes them on the UI thread while it lives.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (this is IHandle)
                messenger?.SubscribeBeginOnUIThread(this);
        }

        protected override void OnDestroy()
        {
            messenger?.Unsubscribe(this);
            base.OnDestroy();
        }
    }
}
