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
    }
}
