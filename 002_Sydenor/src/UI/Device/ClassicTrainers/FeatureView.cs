/*
 * Supplies the rows of the trainer feature list. Each FeatureView shows a feature's name on the
 * left, its selected value towards the right and an arrow at the right edge. It also keeps the
 * TrainerFeature it was last given, so a caller can read it back from the row. The data source
 * follows the same recycling, fixed height and row colouring as the brand list.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class FeatureView : UIListViewItem
    {
        /// <summary>
        /// The feature last passed to SetFeatureData; it changes whenever a recycled row is rebound
        /// to another entry.
        /// </summary>
        public TrainerFeature Feature { get; private set; }
        
        UILabel featureNameLabel;
        UILabel featureSelectedValueLabel;
        UIImage arrow;
        public const int ViewHeight = 45;

        protected override void Initialize()
        {
            base.Initialize();
            featureNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            featureNameLabel.Color = Colors.White;
            
            featureSelectedValueLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            featureSelectedValueLabel.Color = Colors.White;
            
            arrow = UIRect.Create<UIImage>(transform);
            arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            arrow.Size = new Vector2(11, 22);
        }

        /// <summary>
        /// Both labels are resized to their text before the relayout flag is set, so LayoutChildren
        /// positions them at their new widths.
        /// </summary>
        public void SetFeatureData(TrainerFeature feature)
        {
            Feature = feature;
            featureNameLabel.Text = feature.FeatureName;
            featureSelectedValueLabel.Text = feature.SelectedValue;
            featureNameLabel.TrimSize();
            featureSelectedValueLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            featureNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);
            featureSelectedValueLabel.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 53, 0);
            arrow.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
        }
    }

    /// <summary>
    /// A single section of trainer features with no headers; rows come from Data in order and are
    /// coloured like the brand and trainer lists.
    /// </summary>
    public class FeaturesListViewDataSource : IListViewDataSource
    {
        private const string RecycleId = "FeatureView";
        public List<TrainerFeature> Data = new List<TrainerFeature>();

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section) => 0;

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = (FeatureView)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<FeatureView>(listView.transform);
                item.RecycleId = RecycleId;
            }

            // The row's feature is rebound on every call, whether the view is new or recycled, so
            // a reused row never reports the previous entry's Feature.
            item.SetFeatureData(Data[row]);
            item.name = RecycleId + row;
            // A selected row is blue; otherwise odd rows are clear and even rows Black25.
            item.BackgroundColor = listView.IsItemSelected(new ListViewPath(section, row)) ? Colors.Blue : row % 2 == 1 ? Colors.Clear : Colors.Black25;
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row) => FeatureView.ViewHeight;

        /// <summary>
        /// The row count is read straight from Data, so changes to the list show only when the list
        /// view next asks for rows.
        /// </summary>
        public int GetRowCount(UIListView listView, int section) => Data.Count;

        public int GetSectionCount(UIListView listView) => 1;

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
