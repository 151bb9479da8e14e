/*
 * Supplies a single-section list of trainer names to a UIListView and defines the row view that
 * draws them. Rows are fetched from the list view's recycle pool under one id and created only
 * when none is available; each row gets its name, a row-numbered object name and a background that
 * is blue when selected and otherwise alternates between two shades. Every row is ViewHeight tall
 * and no section header is provided.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainerView : UIListViewItem
    {
        /// <summary>
        /// Returned by GetItemHeight for every row.
        /// </summary>
        public const int ViewHeight = 45;

        public UILabel TrainerNameLabel;
        
        private UIButton selectButton;

        protected override void Initialize()
        {
            base.Initialize();

            TrainerNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            TrainerNameLabel.Color = Colors.White;
 
            selectButton = ButtonFactory.CreateGreen(transform, Backend.Translation.I18n.General.Get("selectButton", true).ToUpper(), null, ButtonSize.Small);
            selectButton.Width = 73;
            selectButton.MinWidth = 73;
            selectButton.MaxWidth = 150;
            selectButton.SetPreferredWidth();
            // Clicking the select button is handled like clicking the row itself, passing no
            // pointer event data.
            selectButton.OnClick.AddListener(() =>
            {
                OnPointerClick(null);
            });
        }
        
        public void SetTrainerName(string trainerName)
        {
            TrainerNameLabel.Text = trainerName;
            // The label is shrunk to its new text, then a relayout is requested so it and the
            // button are positioned again.
            TrainerNameLabel.TrimSize();
            
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Label and button mirror each other with 22-unit insets from the row's left and right
            // edges.
            TrainerNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);
            selectButton.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
        }
    }

    public class TrainersListViewDataSource : IListViewDataSource
    {
        public List<string> Data = new List<string>();
        
        private const string RecycleId = "TrainerView";


        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No header view is provided for any section.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = Data[row];
            
            // Reuses a pooled row of this id when one exists; otherwise a new row is created and
            // tagged with the id so it can be pooled later.
            var view = (TrainerView)listView.GetRecycledItem(RecycleId);
            if (view == null)
            {
                view = UIRect.Create<TrainerView>(listView.transform);
                view.RecycleId = RecycleId;
            }
            
            view.SetTrainerName(item);

            // The object name carries the row index, e.g. "TrainerView3".
            view.name = RecycleId + row;
            
            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                view.BackgroundColor = Colors.Blue;
            }
            else
            {
                // Even rows get Black25 and odd rows Clear, e.g. row 0 is Black25 and row 1 is
                // Clear.
                view.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }
            return view;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return TrainerView.ViewHeight;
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
