using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A row of a list view. Items with the same RecycleId are reused for rows scrolled into view.
    /// </summary>
    public class UIListViewItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        private Selectable selectable;
        private UIRect separator;

        public string RecycleId { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// An item without a RecycleId that the list destroys when it leaves the view, since it
        /// cannot be reused.
        /// </summary>
        public bool AutoDestroy { get; set; }

        /// <summary>
        /// The line under the row, made when first asked for; a row may hide it.
        /// </summary>
        public UIRect Separator => separator != null ? separator : separator = UIRect.Create<UIRect>(transform, "separator");

        public virtual Selectable SelectableComponent => selectable != null ? selectable : selectable = GetComponent<Selectable>() ?? gameObject.AddComponent<Selectable>();

        public virtual void OnPointerClick(PointerEventData eventData) => Select();

        public virtual void OnSubmit(BaseEventData eventData) => Select();

        // A click or submit selects this row in the list view that holds it and tells the list's listeners (their handlers
        // select rows themselves, so SelectItem raises nothing).
        protected void Select()
        {
            var listView = GetComponentInParent<UIListView>();
            var path = listView != null ? listView.GetPath(this) : null;
            if (path != null)
            {
                listView.SelectItem(path.Value);
                listView.OnItemSelected.Invoke(path.Value.Section, path.Value.Row);
            }
        }
    }
}
