using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view holding a scrollbar whose Handle moves along it; Thickness is its width across.
    /// </summary>
    public class UIScrollbar : UIView
    {
        private Scrollbar scrollbar;
        private UIView handle;

        public Scrollbar ScrollbarComponent => scrollbar != null ? scrollbar : scrollbar = GetComponent<Scrollbar>() ?? gameObject.AddComponent<Scrollbar>();

        public UIView Handle
        {
            get
            {
                if (handle == null)
                {
                    handle = Create<UIView>(transform, "handle");
                }
                return handle;
            }
        }

        public float Thickness { get; set; } = 6;
    }
}
