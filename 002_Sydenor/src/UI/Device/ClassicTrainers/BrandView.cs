/*
 * Supplies the rows of a single-section list of brand names. BrandsListViewDataSource hands the
 * list view one BrandView per entry of Data, reusing recycled views under a shared recycle id.
 * Each BrandView shows its name on the left and a right-pointing arrow on the right. Every row has
 * height ViewHeight, and no headers are drawn.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    /// <summary>
    /// A fixed-height list row. Initialize builds the label and arrow once, and SetBrandName may
    /// run many times as the row is recycled.
    /// </summary>
    public class BrandView : UIListViewItem
    {
        public UILabel BrandNameLabel;
        
        UIImage arrow;
        public const int ViewHeight = 45;

        protected override void Initialize()
        {
            base.Initialize();
            BrandNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            BrandNameLabel.Color = Colors.White;
            
            arrow = UIRect.Create<UIImage>(transform);
            arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            arrow.Size = new Vector2(11, 22);
        }

        /// <summary>
        /// Resizes the label to its new text and flags a relayout, so a recycled row never keeps
        /// the previous brand's width.
        /// </summary>
        public void SetBrandName(string brandName)
        { 
            BrandNameLabel.Text = brandName;
            BrandNameLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            BrandNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);
            arrow.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
        }
    }

    public class BrandsListViewDataSource : IListViewDataSource
    {
        private const string RecycleId = "BrandView";
        public List<string> Data = new List<string>();

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Data is indexed by row alone because GetSectionCount reports a single section; a row
            // outside Data throws.
            var itemData = Data[row];
            // Rows that leave the view are handed back to the list view under RecycleId and reused
            // here; a new view is created only when none is waiting.
            var item = (BrandView) listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<BrandView>(listView.transform);
                item.RecycleId = RecycleId;
            }
            
            item.SetBrandName(itemData);
            item.name = RecycleId + row;
            // Selection wins over striping: a selected row is blue; otherwise odd rows are clear
            // and even rows Black25, so row 0 is Black25 and row 1 clear.
            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                item.BackgroundColor = Colors.Blue;
            }
            else
            {
                item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }
            
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return BrandView.ViewHeight;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
