/*
 * Fills the live segments section of an activity summary from its view model. Set hides the
 * section when there are no results, and shows a not-connected panel for None or Error
 * connections. Otherwise it shows a table with one row per segment, each cloned from the row
 * template. A Common connection gives a limited view: the limited-access label is shown and the PR
 * and KOM columns are hidden.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using System.Linq;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary.LiveSegments
{
    public class LiveSegmentsWidget : UitkTemplateScript
    {
        private readonly VisualTreeAsset segmentRowTemplate;
        
        private Button connectAccountButton;
        private VisualElement notConnectedState;
        private VisualElement connectedState;

        /// <summary>
        /// This field is updated only when Set receives results, so LimitedView and NotConnected
        /// keep the previous status after an empty call.
        /// </summary>
        private LiveSegmentConnectionType currentConnectionStatus;

        public LiveSegmentsWidget(VisualElement root, VisualTreeAsset rowTemplate) : base(root)
        {
            segmentRowTemplate = rowTemplate;
            connectAccountButton = root.AssertQ<Button>("ConnectButton");
            notConnectedState = root.AssertQ("NotConnectedState");
            connectedState = root.AssertQ("ConnectedState");
        }

        /// <summary>
        /// Any connection type other than None, Error or Common shows the full table.
        /// </summary>
        public bool LimitedView => currentConnectionStatus == LiveSegmentConnectionType.Common;
        public bool NotConnected => currentConnectionStatus == LiveSegmentConnectionType.None || currentConnectionStatus == LiveSegmentConnectionType.Error;

        public void Set(ActivitySummaryLiveSegmentsViewModel liveSegmentsResults)
        {
            if (liveSegmentsResults == null || liveSegmentsResults.LiveSegments.IsNullOrEmpty())
            {
                SetDisplay(false);
                return;
            }
            SetDisplay(true);
            currentConnectionStatus = liveSegmentsResults.ConnectionType;

            if (NotConnected)
            {
                ShowNotConnectedState();
                return;
            }
                
            ShowConnectedState();
            connectedState.AssertQ<Label>("LimitedAccessLabel").SetDisplay(LimitedView);

            var segmentsData = liveSegmentsResults.LiveSegments;
            var table = connectedState.AssertQ("Table");
            var tableHeader = table.AssertQ("Header");
            tableHeader.AssertQ<Label>("PR").SetDisplay(!LimitedView);
            var kom = tableHeader.AssertQ<Label>("KOM");
            kom.SetDisplay(!LimitedView);
            // Index 0 exists because empty lists returned early. A Male rider on the first segment
            // gets the KOM header text, and any other gender gets the QOM one.
            kom.text = I18n.Get(segmentsData[0].RiderGender == Backend.User.UserGender.Male ? "LiveSegmentsTableKOMDiff" : "LiveSegmentsTableQOMDiff");
            // If any segment beat the best or the PR, the Segment header gets an 80-unit left
            // margin, and the same flag is passed to every row.
            var someOvercomed = segmentsData.Any(s => s.OvercomeBest || s.OvercomePr);
            if (someOvercomed)
            {
                tableHeader.AssertQ<Label>("Segment").style.marginLeft = 80;
            }
            
            var rows = table.AssertQ("DataRows");
            // Clearing first keeps repeated Set calls from stacking on rows from an earlier
            // result.
            rows.Clear();
            foreach (var segment in segmentsData)
            {
                rows.Add(CreateLiveSegmentRow(segment, someOvercomed).Root);
            }
        }
    
        private LiveSegmentRow CreateLiveSegmentRow(LiveSegmentResult segmentData, bool overcomeSome)
        {
            // Each row gets a fresh clone of the template and the current LimitedView.
            return new LiveSegmentRow(segmentRowTemplate.CloneTree(), segmentData, LimitedView, overcomeSome);
        }

        private void ShowNotConnectedState()
        {
            connectedState.SetDisplay(false);
            notConnectedState.SetDisplay(true);
        }

        private void ShowConnectedState()
        {
            notConnectedState.SetDisplay(false);
            connectedState.SetDisplay(true);
        }
    }
}
