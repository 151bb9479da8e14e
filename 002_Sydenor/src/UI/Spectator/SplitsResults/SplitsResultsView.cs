/*
 * Spectator panel that lists rider results at one split of a route. It has a split dropdown, a
 * gender filter, a column header and a scrolling list. SetSplitData supplies every split with its
 * results and the rider list, then selects a split. UpdateSplitData later replaces one split's
 * results and refreshes the list if that split is shown. Dropdown indexes map to splits by sorting
 * the dictionary keys by DistanceMeters. The scrollToEnd flag decides whether new results scroll
 * to the bottom: user scrolling, ShowFirst and the gender filter clear it, while choosing a split
 * or ShowLast set it.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitsResultsView : UIView
    {
        private string followedRiderFirebaseUid = string.Empty;
        /// <summary>
        /// Starts true, so the first results that arrive scroll the list to the bottom.
        /// </summary>
        private bool scrollToEnd = true;
        private Dictionary<RouteSplitData, RouteSplitResultData> splitsResults = new Dictionary<RouteSplitData, RouteSplitResultData>();
        private List<IRouteRider> riders = new List<IRouteRider>();

        public SplitResultsListView ResultsListView { get; private set; }
        public UIDropdown SplitSelectionDropdown { get; private set; }
        public UIDropdown GenderFilterSelectionDropdown { get; private set; }
        public SpectatorScreenController SpectatorScreenController { get; set; }
        /// <summary>
        /// Setting this re-renders the current split so the highlight moves to the new rider.
        /// Nothing is refreshed before a split has been selected.
        /// </summary>
        public string FollowedRiderFirebaseUid
        {
            get { return followedRiderFirebaseUid; }
            set
            {
                followedRiderFirebaseUid = value;

                if (currentSplit != null)
                {
                    UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
                }
            }
        }

        UIView listHeaderView;
        UIRect headerTitlesRect;
        UILabel nameLabel;
        UILabel teamLabel;
        UILabel timeGapLabel;
        const int HeaderRectMarginLeft = 148;
        const int HeaderRectMarginRight = 75;

        GenderFilter genderFilter;
        /// <summary>
        /// Null until SetSplitData selects a split. The uid setter, the gender handler and
        /// ShowFirst/ShowLast do nothing while it is null.
        /// </summary>
        RouteSplitData currentSplit;

        protected override void Initialize()
        {
            base.Initialize();
            
            RaycastTarget = false;

            SplitSelectionDropdown = DropdownFactory.Create(transform, "SplitSelectionDropdown");
            SplitSelectionDropdown.OnValueChanged.AddListener(SplitSelectionChanged);

            GenderFilterSelectionDropdown = DropdownFactory.Create(transform, "GenderFilterSelectionDropdown");
            // GenderFilterSelectionChanged casts the selected index straight to GenderFilter, so
            // items 0, 1 and 2 must line up with All, Men and Women.
            GenderFilterSelectionDropdown.SetItems(new[] { I18n.General.Get("allLabel"), I18n.General.Get("menLabel"), I18n.General.Get("womenLabel") });
            GenderFilterSelectionDropdown.OnValueChanged.AddListener(GenderFilterSelectionChanged);
            GenderFilterSelectionDropdown.SelectedIndex = 0;

            listHeaderView = UIRect.Create<UIView>(this.transform, "listHeaderView");
            listHeaderView.BackgroundColor = Colors.Black;
            listHeaderView.CornerRadius = new Vector4(16, 16, 0, 0);

            // The header titles sit on their own rect above the black header background and cover
            // only name, team and time gap. LayoutChildren offsets them so they line up with the
            // row columns.
            headerTitlesRect = UIRect.Create<UIRect>(this.transform, "headerTitlesRect");
            var headerTitlesLayout = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            headerTitlesLayout.childForceExpandHeight = false;
            headerTitlesLayout.childForceExpandWidth = false;
            headerTitlesLayout.childAlignment = TextAnchor.MiddleLeft;

            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"), 16,FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Colors.White;
            var nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.preferredWidth = 200;
            nameLabelLayoutElement.minWidth = 200;
            nameLabelLayoutElement.preferredHeight = 45;
            
            teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"), 16,FontTypeFace.Proportional);
            teamLabel.name = "teamLabel";
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.Color = Colors.White;
            var teamLabelLayoutElement = teamLabel.AddComponent<LayoutElement>();
            teamLabelLayoutElement.flexibleWidth = 1;
            teamLabelLayoutElement.preferredHeight = 30;

            timeGapLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("splitResultsTimeGapLabel"), 16, FontTypeFace.Proportional);
            timeGapLabel.name = "timeGapLabel";
            timeGapLabel.Alignment = TextAnchor.MiddleRight;
            timeGapLabel.Color = Colors.White;
            var timeGapLabelLayoutElement = timeGapLabel.AddComponent<LayoutElement>();
            timeGapLabelLayoutElement.preferredWidth = 170;
            timeGapLabelLayoutElement.minWidth = 170;
            timeGapLabelLayoutElement.preferredHeight = 45;

            ResultsListView = UIRect.Create<SplitResultsListView>(this.transform);
        }

        private void SplitSelectionChanged(int index)
        {
            scrollToEnd = true;
            // The index is resolved against the keys sorted by DistanceMeters, the same order
            // SetSplitData uses to fill the dropdown, so dropdown item i and split i match.
            currentSplit = splitsResults.OrderBy(sr => sr.Key.DistanceMeters).Select(sr => sr.Key).ToList()[index];
            var splitResults = splitsResults[currentSplit];
            // Null results give an empty list. Otherwise rows are sorted by Position before the
            // gender filter runs.
            var results = splitResults.UserResults == null ? new List<ResultWrapper>() : ConvertResultList(splitResults.UserResults).OrderBy(r => r.Position).ToList();
            SetSplitResultsList(results);
            if (SpectatorScreenController != null)
            {
                // The controller receives the dropdown index, which is the split's place in
                // distance order, not a dictionary key.
                SpectatorScreenController.RequestSplitResults(index);
                SpectatorScreenController.FixCameraOnSplit(index);
            }
        }

        private void GenderFilterSelectionChanged(int index)
        {
            genderFilter = (GenderFilter) index;
            // Clearing scrollToEnd keeps the refresh below, and later updates, from jumping to the
            // bottom.
            scrollToEnd = false;
            if (currentSplit != null)
            {
                UpdateSplitData(currentSplit, splitsResults[currentSplit].UserResults);
            }
        }

        private void SetSplitResultsList(List<ResultWrapper> results)
        {
            switch(genderFilter)
            {
                case GenderFilter.Men:
                    results = results.Where(r => r.Gender == UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    results = results.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }

            // With a filter active, positions are renumbered 1..n among the remaining riders, e.g.
            // women at overall positions 1, 2 and 4 show as 1, 2 and 3. With All, the original
            // positions are kept.
            if (genderFilter  != GenderFilter.All)
            {
                UpdatePositions(results);
            }

            (ResultsListView.DataSource as SplitResultsListDataSource).Data = results;
            ResultsListView.ReloadData();
        }

        /// <summary>
        /// Assumes the list is already sorted by Position, as every caller sorts it before
        /// SetSplitResultsList. The wrappers are changed in place.
        /// </summary>
        private void UpdatePositions(List<ResultWrapper> results)
        {
            for (int i = 0; i < results.Count; i++)
            {
                results[i].Position = i+1;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            SplitSelectionDropdown.Top = 41;

            GenderFilterSelectionDropdown.CenterY = SplitSelectionDropdown.CenterY;
            GenderFilterSelectionDropdown.Left = SplitSelectionDropdown.Right + 20;

            listHeaderView.Size = new Vector2(Size.x, SplitResultsListViewItem.ViewHeight);
            listHeaderView.Top = 95;

            // HeaderRectMarginLeft of 148 equals the row's first three columns plus spacing (rank
            // 45 + 10 + avatar 34 + 10 + flag 39 + 10). The 75 right margin matches the row's
            // MarginRight, so each title sits above its column.
            headerTitlesRect.Size = new Vector2(listHeaderView.Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, listHeaderView.Size.y);
            headerTitlesRect.Top = listHeaderView.Top;
            headerTitlesRect.Left = listHeaderView.Left + HeaderRectMarginLeft;

            ResultsListView.Size = new Vector2(Size.x, 547);
            ResultsListView.Top = listHeaderView.Bottom;
        }

        protected override void Update()
        {
            base.Update();

            // Any mouse wheel movement turns auto-scroll off until ShowLast or a split change sets
            // it again.
            if (Input.mouseScrollDelta.magnitude > 0)
            {
                scrollToEnd = false;
            }
        }

        private List<ResultWrapper> ConvertResultList(List<UserSplitResultData> results)
        {
            if (results == null)
            {
                return new List<ResultWrapper>();
            }

            // Each wrapper receives the rider's colour and whether its uid equals the followed
            // rider's.
            return results.Select(r => r.ConvertToWrapperClass(GetRiderColor(r.FirebaseUid), r.FirebaseUid == FollowedRiderFirebaseUid)).ToList();
        }

        /// <summary>
        /// Linear search through riders. A uid not in the list falls back to yellow.
        /// </summary>
        private Color GetRiderColor(string riderFirebaseUid)
        {
            foreach(IRouteRider rider in riders)
            {
                if(rider.FirebaseUid == riderFirebaseUid)
                {
                    return rider.UserColor;
                }
            }
            
            return Colors.Yellow;
        }

        public void SetSplitData(Dictionary<RouteSplitData, RouteSplitResultData> splitsResults, int currentSplitIndex, List<IRouteRider> riders, string followedRiderFirebaseUid)
        {
            this.splitsResults = splitsResults;
            // Assigned through the property after splitsResults but before riders. If a split was
            // already selected, that refresh reads the new dictionary and the previous rider list.
            this.FollowedRiderFirebaseUid = followedRiderFirebaseUid;
            this.riders = riders;

            SplitSelectionDropdown.SetItems(splitsResults.OrderBy(sr => sr.Key.DistanceMeters).Select(sr => sr.Key).Select(r => r.Name).ToArray());
            // A negative index is clamped, e.g. -1 becomes 0, which selects the first split by
            // distance.
            currentSplitIndex = Mathf.Max(currentSplitIndex, 0);
            SplitSelectionDropdown.SelectedIndex = currentSplitIndex;
            // Called directly, so the list, the scroll flag and the controller requests are
            // updated for the chosen split.
            SplitSelectionChanged(currentSplitIndex);
        }

        /// <summary>
        /// The split must already be a key of the dictionary given to SetSplitData, since its entry
        /// is written before any check. Results for other splits are stored for later selection but
        /// not shown now.
        /// </summary>
        public void UpdateSplitData(RouteSplitData split, List<UserSplitResultData> splitResults)
        {
            splitsResults[split].UserResults = splitResults;

            if (split == currentSplit)
            {
                SetSplitResultsList(ConvertResultList(splitResults).OrderBy(r => r.Position).ToList());
                // Scrolls only when there are rows and auto-scroll is still on.
                if (splitResults != null && splitResults.Count > 0 && scrollToEnd)
                {
                    ResultsListView.ScrollToBottom(true);
                }
            }
        }

        /// <summary>
        /// Scrolls to the top and turns auto-scroll off, so later result updates leave the view at
        /// the first rows. Does nothing unless a selected split exists in the dictionary.
        /// </summary>
        public void ShowFirst()
        {
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
            {
                return;
            }

            scrollToEnd = false;
            if (splitsResults[currentSplit].UserResults?.Count > 0)
            {
                ResultsListView.ScrollToTop(true);
            }
        }

        /// <summary>
        /// The counterpart of ShowFirst: it turns auto-scroll back on and jumps to the last row
        /// when the current split has results.
        /// </summary>
        public void ShowLast()
        {
            if (currentSplit == null || splitsResults == null || !splitsResults.ContainsKey(currentSplit))
            {
                return;
            }
            
            scrollToEnd = true;
            if (splitsResults[currentSplit].UserResults?.Count > 0)
            {
                ResultsListView.ScrollToBottom(true);
            }
        }
    }
}
