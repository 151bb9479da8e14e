/*
 * Adds focus navigation to the desktop career screen through a UINavigation graph that links the
 * back button, the top bar, the more-info button and the timeline buttons. The graph is rebuilt
 * from scratch at Start and whenever the timeline's items change, because its buttons change with
 * them.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.Career.Timeline;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.UserProfile.Career {

    public class CareerDetailScreenDesktop : CareerDetailScreenBase {

        private UINavigation navigation;

        protected override void Start() {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize() {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void OnTimelineViewItemsChanged() {
            base.OnTimelineViewItemsChanged();
            UpdateNavigation();
        }

        private List<Node> GetTimelineNavigationNodes(CareerTimelineView timelineView) {
            var timelineSelectableNodes = new List<Node>();
            timelineSelectableNodes.AddRange(timelineView.GetNavigationButtons().Select(b => navigation.Add(b)));
            return timelineSelectableNodes;
        }

        protected virtual Node GetMoreInfoNode() {
            return navigation.Add(MoreInfoButton.ButtonComponent);
        }

        private void UpdateNavigation() {
            // Clearing first drops nodes for timeline buttons that no longer exist.
            navigation.Clear();
            var nodeBack = navigation.Add(BackButton.ButtonComponent);
            var topBarFirst = topBar.SetNavigation(navigation, nodeBack);
            var nodeMoreInfo = GetMoreInfoNode();
            var timelineSelectableNodes = GetTimelineNavigationNodes(CareerTimelineView);
            NavigationNodesFactory.CreateListNavigation(timelineSelectableNodes, parent: nodeBack);
            var firstTimelineNode = timelineSelectableNodes.FirstOrDefault();
            // Back goes down to the first timeline node and right to more-info, and both go up to
            // the top bar's first node. Default focus is the first timeline node, or back when the
            // timeline is empty.
            nodeBack.Down(firstTimelineNode).Right(nodeMoreInfo).Up(topBarFirst);
            nodeMoreInfo?.Left(nodeBack).Down(firstTimelineNode).Up(topBarFirst);
            navigation.Default = (firstTimelineNode == null) ? nodeBack : firstTimelineNode;
            navigation.UpdateTopology();
        }
    }
}
