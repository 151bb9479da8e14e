namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// The controller on a screen's game object: the screen stack tells it when the screen appears and
    /// closes.
    /// </summary>
    public abstract class ScreenControllerBase : ViewController
    {
        public virtual void OnAppear(bool pushed)
        {
        }

        public virtual void OnClose()
        {
        }

        public T GetScreen<T>() where T : UIScreen => GetComponent<T>();

        /// <summary>
        /// Each subclass chain declares this once, so a controller derives from exactly one base.
        /// </summary>
        protected abstract void SingleInheritanceCertainty();
    }
}
