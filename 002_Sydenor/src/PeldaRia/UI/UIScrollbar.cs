using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view holding a scrollbar.
    /// </summary>
    public class UIScrollbar : UIView
    {
        private Scrollbar scrollbar;

        public Scrollbar ScrollbarComponent => scrollbar != null ? scrollbar : scrollbar = GetComponent<Scrollbar>() ?? gameObject.AddComponent<Scrollbar>();
    }
}
