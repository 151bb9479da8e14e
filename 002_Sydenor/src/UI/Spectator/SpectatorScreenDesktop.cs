/*
 * Adds directional focus navigation (UINavigation) to the spectator screen. It covers the top-bar
 * buttons and the controls of whichever panel is open, riders list or splits. UpdateNavigation
 * throws away and rebuilds the whole node graph whenever the set of focusable controls may have
 * changed. Triggers are list value or visible-item events, dropdown changes, panel toggles,
 * video-mode and change-view visibility changes, and a per-frame check of the open list's row
 * count. Initialize wires the listeners, and Start builds the first graph once everything exists.
 */
using System.Collections.Generic;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Training.RidersList;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorScreenDesktop : SpectatorScreenBase
    {
        /// <summary>
        /// Supplies the desktop riders view to the base class factory.
        /// </summary>
        protected override RidersViewBase CreateRidersView() => UIRect.Create<RidersViewDesktop>(transform);

        private UINavigation navigation;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            navigation = AddComponent<UINavigation>();
            
            RidersView.RidersListView.OnValueChanged.AddListener(_ => UpdateNavigation());
            RidersView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            
            SplitsView.ResultsListView.OnValueChanged.AddListener(_ => UpdateNavigation());
            SplitsView.ResultsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            
            SplitsView.SplitSelectionDropdown.OnValueChanged.AddListener(_ => UpdateNavigation());
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();

            // Polls only the open panel's list. The toggles keep the two panels from being open
            // together.
            if (RidersView.Active)
            {
                CheckUpdateNavigation(RidersView.RidersListView);
            }
            
            if (SplitsView.Active)
            {
                CheckUpdateNavigation(SplitsView.ResultsListView);
            }
        }

        /// <summary>
        /// Child count of the open list's content at the last check. It is shared by both lists and
        /// reset to 0 on every toggle.
        /// </summary>
        private int itemCount = 0;
        
        /// <summary>
        /// A change in child count rebuilds the graph once. For example, going from 12 rows to 13
        /// triggers one UpdateNavigation, then stays quiet until the count changes again.
        /// </summary>
        private void CheckUpdateNavigation(UIListView listView)
        {
            if (itemCount != listView.Content.transform.childCount)
            {
                UpdateNavigation();
                itemCount = listView.Content.transform.childCount;
            }
        }
        
        public override void ToggleRidersList()
        {
            base.ToggleRidersList();

            // Besides the immediate rebuild, the reset makes the next Update rebuild again if the
            // newly opened list then has any rows.
            itemCount = 0;
            UpdateNavigation();
        }
        
        public override void ToggleSplitsView()
        {
            base.ToggleSplitsView();

            itemCount = 0;
            UpdateNavigation();
        }

        public override bool ShowVideoModeButtons
        {
            get => showVideoModeButtons;
            set
            {
                // Returns early when the value is unchanged, so the base setter and the rebuild
                // run only on a real change.
                if (showVideoModeButtons == value)
                {
                    return;
                }
                
                base.ShowVideoModeButtons = value;
                UpdateNavigation();
            }
        }

        public override void SetChangeViewModeButtonVisible(bool visible)
        {
            // Rebuilds only when the change-view button's visibility actually flipped.
            var prevActive = changeViewModeButton.Active;
            base.SetChangeViewModeButtonVisible(visible);
            var newActive = changeViewModeButton.Active;
            if (prevActive != newActive)
            {
                UpdateNavigation();
            }
        }

        private void UpdateNavigation()
        {
            // A disabled navigation component keeps its old graph; nothing is cleared.
            if (navigation.enabled == false)
            {
                return;
            }
            
            navigation.Clear();

            // Optional controls stay null when hidden, and the ?? fallbacks below skip them when
            // linking neighbours.
            var modeNode = changeViewModeButton.Active ? navigation.Add(changeViewModeButton.ButtonComponent) : null;
            var closeNode = navigation.Add(CloseButton.ButtonComponent);
            var menuNode = navigation.Add(menuButton.ButtonComponent);
            var videoModeFrontNode = ShowVideoModeButtons ? navigation.Add(videoModeFrontButton.ButtonComponent) : null;
            var videoModePanoNode = ShowVideoModeButtons ? navigation.Add(videoModePanoButton.ButtonComponent) : null;
            var videoModeRearNode = ShowVideoModeButtons ? navigation.Add(videoModeRearButton.ButtonComponent) : null;
            
            var (contentFirstNode, contentSecondNode, contentThridNode, contentList, firstCell, lastCell) = GetContentNodes();
            
            var topLeftNode = modeNode ?? closeNode;
            var topMiddleNode = videoModeFrontNode ?? topLeftNode;
            var topRightMiddleNode = videoModePanoNode ?? videoModeFrontNode;
            var topRightNode = videoModeRearNode ?? videoModePanoNode;

            var listFirstNode = contentThridNode ?? topRightNode;
            var listLeftNode = contentThridNode ?? contentSecondNode ?? contentFirstNode;
            var listRightNode = videoModeRearNode ?? listLeftNode;
            var listRightMiddleNode = videoModePanoNode ?? listRightNode;
            var listMiddleNode = videoModeFrontNode ?? listRightMiddleNode;
            var listTopNode = firstCell;
            var listBottomNode = lastCell;
            
            // With every optional control present, Right steps close → menu → first content →
            // second → third → rear → pano → front → change-view → close, and Left walks the same
            // ring backwards. Down from any of these goes to the list's first cell and Up to its
            // last cell.
            videoModeRearNode?.Left(listLeftNode).Right(topRightMiddleNode).Down(listTopNode).Up(listBottomNode);
            videoModePanoNode?.Left(listRightNode).Right(topMiddleNode).Down(listTopNode).Up(listBottomNode);
            videoModeFrontNode?.Left(listRightMiddleNode).Right(topLeftNode).Down(listTopNode).Up(listBottomNode);
            modeNode?.Left(listMiddleNode).Right(closeNode).Down(listTopNode).Up(listBottomNode);

            closeNode.Left(modeNode ?? listMiddleNode).Right(menuNode).Down(listTopNode).Up(listBottomNode);
            menuNode.Left(closeNode).Right(contentFirstNode ?? listFirstNode).Down(listTopNode).Up(listBottomNode);

            contentFirstNode?.Left(menuNode).Right(contentSecondNode ?? listFirstNode).Down(listTopNode).Up(listBottomNode);
            contentSecondNode?.Left(contentFirstNode).Right(listFirstNode).Down(listTopNode).Up(listBottomNode);
            contentThridNode?.Left(contentSecondNode ?? contentFirstNode).Right(topRightNode).Down(listTopNode).Up(listBottomNode);
            
            // Linking the list cells is left to the factory, which receives contentFirstNode and
            // menuNode for the cells' outside neighbours.
            NavigationNodesFactory.CreateListNavigation(contentList, contentFirstNode, menuNode, menuNode, menuNode);
            
            // Focus starts on the menu button; the topology is recomputed only after all links are
            // set.
            navigation.Default = menuNode;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Returns all nulls when neither panel is open, and the riders view wins if both are. The
        /// third control exists only for the riders view when its follow-leader switch is shown.
        /// </summary>
        private (Node, Node, Node, List<Node>, Node, Node) GetContentNodes()
        {
            Node contentFirstNode = null;
            Node contentSecondNode = null;
            Node contentThridNode = null;
            (List<Node> list, Node firstCell, Node lastCell) contentList = (null, null, null);
            if (RidersView.Active)
            {
                contentFirstNode = navigation.Add(RidersView.SearchInputField.InputFieldComponent);
                contentSecondNode = navigation.Add(RidersView.GenderFilterSelectionDropdown.ButtonComponent);
                contentThridNode = RidersView.FollowLeaderSwitch.Active ? navigation.Add(RidersView.FollowLeaderSwitch.ToggleComponent) : null;
                contentList = NavigationNodesFactory.GetListNodes(navigation, RidersView.RidersListView);
            }
            else if (SplitsView.Active)
            {
                contentFirstNode = navigation.Add(SplitsView.SplitSelectionDropdown.ButtonComponent);
                contentSecondNode = navigation.Add(SplitsView.GenderFilterSelectionDropdown.ButtonComponent);
                contentList = NavigationNodesFactory.GetListNodes(navigation, SplitsView.ResultsListView);
            }
            
            return (contentFirstNode, contentSecondNode, contentThridNode, contentList.list, contentList.firstCell, contentList.lastCell);
        }
    }
}
