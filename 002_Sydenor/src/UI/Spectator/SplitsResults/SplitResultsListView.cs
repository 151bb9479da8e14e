/*
 * Turns split result data into rows of a single-section scrolling list. ConvertToWrapperClass
 * copies a UserSplitResultData and adds the colour and followed-rider flag the caller supplies.
 * The data source's Data list holds those wrappers, with row indexes mapping straight to list
 * indexes. Each row is drawn with its own time and the time of Data[0]. SplitResultsListView
 * installs the data source in Awake, before Initialize styles it.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public static class ResultsListExtensions
    {
        public static ResultWrapper ConvertToWrapperClass(this UserSplitResultData result, Color userColor, bool isFollowedRider)
        {
            return new ResultWrapper()
            {
                Position = result.Position,
                Time = result.Time,
                NameShort = result.NameShort,
                NameLong = result.NameLong,
                UserAvatarUrl = result.UserAvatarUrl,
                UserColor = userColor,
                IsFollowedRider = isFollowedRider,
                Gender = result.Gender,
                TeamName = result.TeamName,
                CountryCode = result.CountryCode
            };
        }
    }
    
    public class ResultWrapper
    {
        public int Position { get; set; }
        public TimeSpan Time { get; set; }
        public string UserAvatarUrl { get; set; }
        public Color UserColor { get; set; }
        public bool IsFollowedRider { get; set; }
        public UserGender Gender { get; set; }
        public string TeamName { get; set; }
        public string NameShort { get; set; }
        public string NameLong { get; set; }
        public string CountryCode { get; set; }
    }
    
    public class SplitResultsListDataSource : IListViewDataSource
    {
        /// <summary>
        /// Filled and reordered by its owner. The row count follows Data.Count, and Data[0] is the
        /// reference time for every row.
        /// </summary>
        public List<ResultWrapper> Data = new List<ResultWrapper>();
        
        /// <summary>
        /// The same id tags new items and finds recycled ones, so items created here are the ones
        /// reused here.
        /// </summary>
        private const string RecycleId = "SplitResultListView";
        
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No section header: null with height 0.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a recycled item when there is one; otherwise creates one and tags it so the
            // list can recycle it later.
            var itemView = (SplitResultsListViewItem) listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<SplitResultsListViewItem>(listView.transform);
                itemView.RecycleId = RecycleId;
            }

            // Renamed per row because a recycled item may last have shown a different row.
            itemView.name = $"{nameof(SplitResultsListViewItem)}#{row}";
            UpdateItem(itemView, row);

            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Every row has a fixed height of 45.
            return 45;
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
            // Only rows currently on screen are refreshed; off-screen rows get their data when
            // GetItem builds them.
            if (listView.GetVisibleItem(new ListViewPath(section, row)) is SplitResultsListViewItem itemView)
            {
                UpdateItem(itemView, row);
            }
        }
        
        private void UpdateItem(SplitResultsListViewItem itemView, int row)
        {
            var result = Data[row];
            // Data[0] exists whenever any row does, since GetRowCount returns Data.Count.
            var resultFirst = Data[0];
            
            var timeFirst = resultFirst.Time.TotalSeconds;
            var time = result.Time.TotalSeconds;

            // Both times are passed in seconds, for example 125.0 for this row and 120.0 for the
            // first; the item decides how to show them.
            itemView.SetResult(
                result.Position,
                result.UserColor,
                result.UserAvatarUrl,
                result.NameLong,
                result.CountryCode,
                result.TeamName,
                time, 
                timeFirst,
                result.IsFollowedRider);
        }
    }
    
    public class SplitResultsListView : UIListView
    {
        protected override void Awake()
        {
            base.Awake();
            
            // Set in Awake so the data source exists before Initialize and any row requests.
            DataSource = new SplitResultsListDataSource();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(this);
        }
    }
}
