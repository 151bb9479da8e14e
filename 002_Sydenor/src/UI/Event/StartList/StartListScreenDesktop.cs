using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Title.Content;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Event.StartList
{
    /// <summary>
    /// Desktop start list, which adds keyboard or controller focus navigation over the title, the
    /// filter bar and the racer list.
    /// </summary>
    public class StartListScreenDesktop : StartListScreenBase
    {

        private UINavigation navigation;


        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
            // When focus moves onto a row inside the scroll view, that row also becomes the
            // selected racer.
            navigation.FocusChanged = OnSelectedGameObjectChanged;

            // Navigation nodes follow the visible rows, so the graph is rebuilt whenever scrolling
            // changes which items exist.
            racersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            UpdateNavigation();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>(transform);
        }

        private void OnSelectedGameObjectChanged()
        {
            var selectedNode = navigation.Selected;
            var rect = selectedNode.Rect;
            if (rect == null)
                return;

            // Only focus inside the racer scroll view changes the selection. Focus on the filter
            // buttons or on close leaves it unchanged.
            if (rect.GetComponentInParent<UIScrollView>() == null)
                return;

            var itemView = rect.GetComponentInParent<RacersListItemView>();
            racersListView.SetSelectedItem(itemView);
        }

        public override void ShowLoading(bool show)
        {
            base.ShowLoading(show);

            // Showing or hiding the loading indicator swaps the whole navigation graph, so it is
            // rebuilt here.
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            if (!navigation.enabled)
                return;

            navigation.Clear();

            // While loading, the cancel button is the only reachable node.
            if (waitingIndicator.Active)
            {
                var cancel = navigation.Add(waitingIndicator.CancelButton.ButtonComponent);
                navigation.Default = cancel;
                return;
            }

            // Close
            var close = navigation.Add(titleView.CloseButton.ButtonComponent);
            navigation.Default = close;

            // User filter
            var (nameSort, ftpSort, ascend, descend, search, input) = GetFilterNodes();

            // User list
            var (racers, firstRacer, lastRacer) = NavigationNodesFactory.GetListNodes(navigation, racersListView);

            // The links wrap around: the filter row runs left to right and then loops back to
            // close. With no visible racers, the links from close fall back to nameSort or input.
            NavigationNodesFactory.CreateListNavigation(racers, close, close, close, input);

            close
                .Down(input)
                .Left(input)
                .Right(firstRacer ?? nameSort)
                .Up(lastRacer ?? input);


            nameSort
                .Left(close)
                .Right(ftpSort)
                .Down(firstRacer)
                .Up(close);

            ftpSort
                .Left(nameSort)
                .Right(ascend)
                .Down(firstRacer)
                .Up(close);

            ascend
                .Left(ftpSort)
                .Right(descend)
                .Down(firstRacer)
                .Up(close);

            descend
                .Left(ascend)
                .Right(search)
                .Down(firstRacer)
                .Up(close);

            search
                .Left(descend)
                .Right(input)
                .Down(firstRacer)
                .Up(close);

            input
                .Left(search)
                .Right(close)
                .Down(firstRacer)
                .Up(close);

            // Must run after all links are set, so the navigation applies the new graph.
            navigation.UpdateTopology();
        }


        private (Node nameSort, Node ftpSort, Node ascend, Node descend, Node search, Node input) GetFilterNodes()
        {
            var nameSort = navigation.Add(RacersFilterView.NameSortButton.ButtonComponent);
            var ftpSort = navigation.Add(RacersFilterView.FtpSortButton.ButtonComponent);
            var ascend = navigation.Add(RacersFilterView.AscendingButton.ButtonComponent);
            var descend = navigation.Add(RacersFilterView.DescendingButton.ButtonComponent);
            var search = navigation.Add(RacersFilterView.SearchButton.ButtonComponent);
            var input = navigation.Add(RacersFilterView.SearchInput.InputFieldComponent);

            return (nameSort, ftpSort, ascend, descend, search, input);
        }
    }
}
