/*
 * A single-selection racer list that adds its own RacersListViewController on Awake. It keeps the
 * selection across reloads by remembering the selected rider's uid. Any selection, whether a click
 * or SetSelectedItem, runs UpdateSelection, which clears every visible highlight and marks the
 * selected paths. After a reload the controller sets NeedReselectLastItem, and the next Update
 * reselects the remembered rider, or the first visible item if that rider is not visible.
 */
using System.Linq;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI.ListView;
using UnityEngine.Events;

namespace Sydenor.UI.Event.StartList
{
    public class RacersListView : UIListView
    {
        public RacersListViewController Controller { get; private set; } = null!;

        public bool NeedReselectLastItem { get; set; }

        private string selectedItemFirebaseUid = string.Empty;

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<RacersListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.AllowsMultipleSelection = false;
            OnItemSelected.AddListener(new UnityAction<int, int>(UpdateSelection));
            this.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        public void SetSelectedItem(RacersListItemView listViewItem)
        {
            // Programmatic selection is routed through OnItemSelected, so listeners such as the
            // screen's right column react as they would to a click.
            var path = GetPath(listViewItem).GetValueOrDefault();
            OnItemSelected.Invoke(path.Section, path.Row);
        }

        public void ReselectLastItem()
        {
            // Only visible items are searched. A remembered rider scrolled out of view is not
            // found, and selection falls back to the visible item with the smallest key.
            if (!string.IsNullOrEmpty(selectedItemFirebaseUid))
            {
                foreach (RacersListItemView item in VisibleItems.Values)
                {
                    if (item.Data.FirebaseUid == selectedItemFirebaseUid)
                    {
                        SetSelectedItem(item);
                        return;
                    }
                }
            }

            if (VisibleItems.Count > 0)
                SetSelectedItem((RacersListItemView)VisibleItems[VisibleItems.Keys.Min()]);
        }

        protected override void Update()
        {
            base.Update();

            //make sure to reselect only once. when new items appear to the list
            if (NeedReselectLastItem)
            {
                ReselectLastItem();
                NeedReselectLastItem = false;
            }
        }

        private void UpdateSelection(int section, int row)
        {
            var path = new ListViewPath(section, row);
            SelectItem(path);

            // Every visible highlight is cleared before the selected paths are re-marked, because
            // multiple selection is off.
            foreach (RacersListItemView item in VisibleItems.Values)
            {
                item.Selected = false;
            }

            foreach (var path1 in SelectedPaths)
            {
                var item = (RacersListItemView)GetVisibleItem(path1);
                item.Selected = true;
            }

            var viewItem = GetVisibleItem(path) as RacersListItemView;
            selectedItemFirebaseUid = viewItem.Data.FirebaseUid;
        }
    }
}
