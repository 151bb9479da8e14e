/*
 * Shows a plain list of strings in a list view, one fixed-height row per entry. The data source
 * gives the list view a single section of Data.Count rows with no header. It reuses rows recycled
 * under one id and fills each through SetValue, which sizes the label to its text and asks for a
 * new layout.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device.ClassicTrainers
{
    /// <summary>
    /// A list row showing one value of the chosen feature (a resistance level or a wheel size).
    /// </summary>
    public class LevelView : UIListViewItem
    {
        public const int ViewHeight = 45;

        private UILabel valueLabel;

        protected override void Initialize()
        {
            base.Initialize();
            valueLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            valueLabel.Color = Colors.White;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            valueLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            valueLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);
        }
    }

    /// <summary>
    /// Single-section data source for the chosen feature's values, with no headers.
    /// </summary>
    public class LevelsListViewDataSource : IListViewDataSource
    {
        private const string RecycleId = "LevelView";
        public List<string> Data = new List<string>();

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section) => 0;

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // A row recycled under this id is reused. A new row is made and tagged only when none
            // is available, so it can be recycled later.
            var item = (LevelView)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<LevelView>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.SetValue(Data[row]);
            item.name = RecycleId + row;
            // A selected row is blue. Otherwise odd rows are clear and even rows Black25, giving
            // stripes that start dark at row 0, e.g. rows 0 and 2 dark and row 1 clear.
            item.BackgroundColor = listView.IsItemSelected(new ListViewPath(section, row)) ? Colors.Blue : row % 2 == 1 ? Colors.Clear : Colors.Black25;
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row) => LevelView.ViewHeight;

        /// <summary>
        /// A null Data gives zero rows, so GetItem is never asked to index it.
        /// </summary>
        public int GetRowCount(UIListView listView, int section) => Data?.Count ?? 0;

        public int GetSectionCount(UIListView listView) => 1;

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
