using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A row of a list view. Items with the same RecycleId are reused for rows scrolled into view.
    /// </summary>
    public class UIListViewItem : UIView
    {
        private Selectable selectable;

        public string RecycleId { get; set; }

        public bool Selected { get; set; }

        public virtual Selectable SelectableComponent => selectable != null ? selectable : selectable = GetComponent<Selectable>() ?? gameObject.AddComponent<Selectable>();
    }
}
