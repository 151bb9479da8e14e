/*
 * Desktop variant of the training screen. The factory overrides supply desktop sub-views,
 * Initialize adds a lap button left of pause, and at UI scales above 1.1 the charts are hidden
 * while statistics are shown. It also keeps a directional navigation graph that links the visible
 * controls left, right, up and down. UpdateNavigation rebuilds that graph from scratch and is
 * called again wherever the set of visible controls changes: Start, the rider-search and
 * statistics toggles, video-mode and change-view button changes, rider-list changes, creation of
 * the main rider pin, and the ride-next popup. Initialize must add the UINavigation component
 * before any of those calls reaches it.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Kudos;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.Statistics;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Training
{
  public class TrainingScreenDesktop : TrainingScreenBase, Common.Screens.INavigableScreen
  {
    /// <summary>
    /// Resources path of the lap icon, loaded once in Initialize.
    /// </summary>
    private const string LapButtonIconPath = "Images/Icons/icon-lap";

    // HINT: навигация
    protected UINavigation navigation;

    /// <summary>
    /// Created in Initialize, so it is null before that runs.
    /// </summary>
    public UIButton LapButton { get; private set; }

    /// <summary>
    /// needMobileView is ignored here, and the desktop kudos view is always created.
    /// </summary>
    protected override KudosViewBase CreateKudosView(bool needMobileView) => UIRect.Create<KudosViewDesktop>(transform);

    protected override NearbyRidersViewBase CreateNearbyRidersView() => UIRect.Create<NearbyRidersViewDesktop>(transform);

    protected override StatisticsViewBase CreateStatisticsView() => UIRect.Create<StatisticsViewDesktop>(transform);

    protected override RidersList.RidersViewBase CreateRidersView() => UIRect.Create<RidersList.RidersViewDesktop>(transform);

    protected override Magnet.MagnetViewBase CreateMagnetView() => UIRect.Create<Magnet.DetailMagnetView>(transform);

    protected override Instructions.InstructionsViewBase CreateInstructionslView() => UIRect.Create<Instructions.InstructionsViewDesktop>(transform);

    protected override void Start()
    {
      base.Start();
      // Builds the first navigation graph once the base setup has run.
      UpdateNavigation();
    }

    protected override void Update()
    {
      base.Update();
    }

    protected override void Initialize()
    {
      base.Initialize();
      // The main rider pin is a navigation node, so the graph is rebuilt once the chart creates
      // it.
      AltitudeChart.MainRiderPinCreated = UpdateNavigation;

      LapButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(LapButtonIconPath), 
        ButtonSize.Plain, ButtonStyle.Round);
      LapButton.name = nameof(LapButton);
      // Shows the icon at half its native sprite size.
      LapButton.Image.Size = LapButton.Image.NativeSize / 2;
      // Each click asks the controller for a new lap and shows it.
      LapButton.OnClick.AddListener(() =>
      {
        Lap lap = Controller.CreateLap();
        ShowLap(lap);
      });

      // Rider list items are navigation nodes, so a change in the visible items needs a rebuild.
      FindRiderView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
      
      navigation = this.AddComponent<UINavigation>();
      // Когда появляется поп-ап про то, как переключиться на следующий вариант, нужно обновиться для попадания на кнопки в нём.
      OnRideNextVariantShow = UpdateNavigation;
    }

    public override void UpdateLapButton(bool isMultiLap)
    {
      base.UpdateLapButton(isMultiLap);
      // Hidden on multi-lap routes and in tutorial mode. LayoutChildren then places the
      // change-view button next to pause instead.
      LapButton.Active = !isMultiLap && !Controller.TutorialMode;
    }

    protected override void UpdateViewsVisibility()
    {
      // With statistics hidden, the altitude chart is always shown and the detail chart and nearby
      // riders follow their own flags.
      if (!StatisticsView.Active)
      {
        Controller.AltitudeChartController.SetVisibility(true);
        Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
        Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
      }
      else
      {
        float UIScale = Controller.UIScale;
        // Up to a UI scale of 1.1 the charts stay as usual next to statistics. Above 1.1 all three
        // are hidden to make room.
        if (UIScale <= 1.1f)
        {
          Controller.AltitudeChartController.SetVisibility(true);
          Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
          Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
        }
        else
        {
          Controller.AltitudeChartController.SetVisibility(false);
          Controller.DetailAltitudeChartController.SetVisibility(false);
          Controller.NearbyRidersController.SetVisibility(false);
        }

        // From 1.3 up the statistics also switch to compact size. So 1.2 hides the charts and
        // keeps full-size statistics, and 1.3 hides the charts and uses compact statistics.
        bool useShortVersion = UIScale >= 1.3f;
        Controller.StatisticsController.SetSize(useShortVersion);
      }
      base.UpdateViewsVisibility();
    }

    public override void ToggleFindRider()
    {
      base.ToggleFindRider();
      // The toggle adds or removes the search input, gender filter and list nodes, so the graph
      // must be rebuilt.
      UpdateNavigation();
    }

    public override void ToggleStatistics()
    {
      base.ToggleStatistics();
      // Showing statistics can change which chart and list nodes exist.
      UpdateNavigation();
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // The lap button sits 10 units left of pause. The change-view button goes 10 left of
      // whichever of the two is the leftmost visible one, and the video-mode buttons follow it.
      LapButton.Top = 10;
      LapButton.Right = pauseButton.Left - 10;

      UIButton lapButton = LapButton.Active ? LapButton : pauseButton;
      LayoutChangeViewButton(lapButton.Left - 10);
      LayoutVideoModeButtons(changeViewModeButton);
    }

    public override bool ShowVideoModeButtons
    {
      get
      {
        return showVideoModeButtons;
      }
      set
      {
        // An unchanged value returns early, so the navigation graph is not rebuilt for nothing.
        if (showVideoModeButtons == value) return;

        base.ShowVideoModeButtons = value;
        UpdateNavigation();
      }
    }

    public override void SetChangeViewModeButtonVisible(bool visible)
    {
      // Navigation is rebuilt only when the button's visibility actually flips, which is why
      // Active is read before and after the base call.
      bool wasVisible = changeViewModeButton.Active;
      base.SetChangeViewModeButtonVisible(visible);
      bool isVisible = changeViewModeButton.Active;
      if (wasVisible == isVisible) return;
      UpdateNavigation();
    }

    public override void UpdateNavigation()
    {
      // Если отключены и топология не используется, то не обновляем её.
      if (!navigation.enabled)
        return;

      // The graph is rebuilt from nothing on every call, so every node and link below is made
      // again.
      navigation.Clear();

      Node menuButtonn = navigation.Add(menuButton.ButtonComponent);
      // A control gets a node only while it is visible. Hidden ones stay null, and the fallback
      // chains below step past them.
      Node pauseButtonn = pauseButton.Active ? navigation.Add(pauseButton.ButtonComponent) : null;
      Node lapButtonN = LapButton.Active ? navigation.Add(LapButton.ButtonComponent) : null;
      Node changeViewModeButtonn = changeViewModeButton.Active ? navigation.Add(changeViewModeButton.ButtonComponent) : null;
      Node frontButton = ShowVideoModeButtons ? navigation.Add(videoModeFrontButton.ButtonComponent) : null;
      Node panoButton = ShowVideoModeButtons ? navigation.Add(videoModePanoButton.ButtonComponent) : null;
      Node rearButton = ShowVideoModeButtons ? navigation.Add(videoModeRearButton.ButtonComponent) : null;
      Node currentValuesViewn = navigation.Add(currentValuesView.ButtonComponent);
      Node searchInput = FindRiderView != null && FindRiderView.ActiveInHierarchy ? navigation.Add(FindRiderView.SearchInputField.InputFieldComponent) : null;
      Node genderFilter = FindRiderView != null && FindRiderView.ActiveInHierarchy ? navigation.Add(FindRiderView.GenderFilterSelectionDropdown.ButtonComponent) : null;
      Node mainRiderPin = AltitudeChart.MainRiderPin != null && (AltitudeChart.Controller as TrainingAltitudeChartController).AllowPinDrag ? navigation.Add(AltitudeChart.MainRiderPin.Button.ButtonComponent) : null;
      bool kudosActive = kudosView != null && kudosView.ActiveInHierarchy;
      Node kudosButton = kudosActive ? navigation.Add(kudosView.KudosButton.ButtonComponent) : null;
      Node takePullButton = kudosActive ? navigation.Add(kudosView.TakePullButton.ButtonComponent) : null;
      Node followMeButton = kudosActive ? navigation.Add(kudosView.FollowMeButton.ButtonComponent) : null;
      // Ride-next popup buttons are the preferred Down targets. Without the popup, the kudos and
      // follow-me buttons take their place.
      var variantNodes = GetVariantNodes();
      Node rideNextNodeA = variantNodes.Item1 != null ? variantNodes.Item1 : kudosButton;
      Node rideNextNodeB = variantNodes.Item2 != null ? variantNodes.Item2 : followMeButton;

      var riderListNodes = GetRiderListNodes();

      List<Node> riderListContainerItems = riderListNodes.Item1;
      Node riderListSortNode = riderListNodes.Item2;
      Node riderListFirstItemNode = riderListNodes.Item3;

      // Up from the top row leads to the draggable main rider pin, else to the first rider list
      // item, else to the second ride-next target.
      Node toChartPinNode = mainRiderPin != null ? mainRiderPin :
        riderListFirstItemNode != null ? riderListFirstItemNode :
        rideNextNodeB;
      // With neither popup nor kudos, Down falls back to the list's sort node or the pin.
      if (rideNextNodeA == null)
        rideNextNodeA = riderListSortNode != null ? riderListSortNode : mainRiderPin;

      Node rideNextNode = rideNextNodeA;
      // The to... chain gives each top-row button its Right neighbour, replacing a hidden button
      // with the next visible one. For example, without a lap button toViewModeNode becomes pause,
      // or menu if pause is hidden too.
      Node toControlsNode = pauseButtonn != null ? pauseButtonn : menuButtonn;
      Node toViewModeNode = lapButtonN != null ? lapButtonN : toControlsNode;
      Node toChangeScreenNode = changeViewModeButtonn != null ? changeViewModeButtonn : toViewModeNode != null ? toViewModeNode : toControlsNode;
      Node toVideoModeFront = frontButton != null ? frontButton : toChangeScreenNode;
      Node toVideoModePano = panoButton != null ? panoButton : toVideoModeFront;
      Node toVideoModeRear = rearButton != null ? rearButton : toVideoModePano;
      // The leftOf... chain gives Left neighbours in the other direction and ends at the rightmost
      // of current values, search input and gender filter. For example, with no video-mode or
      // change-view buttons, leftOfLap is that node.
      Node currentNode = genderFilter != null ? genderFilter : searchInput != null ? searchInput : currentValuesViewn;
      Node leftOfPano = rearButton != null ? rearButton : currentNode;
      Node leftOfFront = panoButton != null ? panoButton : leftOfPano;
      Node leftOfChangeView = frontButton != null ? frontButton : leftOfFront;
      Node leftOfLap = changeViewModeButtonn != null ? changeViewModeButtonn : leftOfChangeView;
      Node leftOfPause = lapButtonN != null ? lapButtonN : leftOfLap != null ? leftOfLap : currentNode;
      Node leftOfMenu = pauseButtonn != null ? pauseButtonn : leftOfPause != null ? leftOfPause : leftOfLap != null ? leftOfLap : currentNode;

      // Экран тренировки. Список контролов на верху. 
      currentValuesViewn.Left(menuButtonn).Right(searchInput != null ? searchInput : toVideoModeRear).Down(rideNextNode).Up(toChartPinNode);
      // The top row runs left to right as current values, search, gender filter, rear, pano,
      // front, change view, lap, pause, menu. Menu wraps to current values and back.
      if (genderFilter != null)
        genderFilter.Left(searchInput).Right(toVideoModeRear).Down(rideNextNode).Up(toChartPinNode);
      if (searchInput != null)
        searchInput.Left(currentValuesViewn).Right(genderFilter != null ? genderFilter : toVideoModeRear).Down(rideNextNode).Up(toChartPinNode);
      if (changeViewModeButtonn != null)
        changeViewModeButtonn.Left(leftOfChangeView).Right(toViewModeNode).Down(rideNextNode).Up(toChartPinNode);
      if (frontButton != null)
        frontButton.Left(leftOfFront).Right(toChangeScreenNode).Down(rideNextNode).Up(toChartPinNode);
      if (panoButton != null)
        panoButton.Left(leftOfPano).Right(toVideoModeFront).Down(rideNextNode).Up(toChartPinNode);
      if (rearButton != null)
        rearButton.Left(currentNode).Right(toVideoModePano).Down(rideNextNode).Up(toChartPinNode);
      if(lapButtonN != null)
        lapButtonN.Left(leftOfLap).Right(toControlsNode).Down(rideNextNode).Up(toChartPinNode);
      if (pauseButtonn != null)
        pauseButtonn.Left(leftOfPause).Right(menuButtonn).Down(rideNextNode).Up(toChartPinNode);
      menuButtonn.Left(leftOfMenu).Right(currentValuesViewn).Down(rideNextNode).Up(toChartPinNode);

      // Down from the pin returns to menu. Up goes to the second ride-next target, else the first
      // list item, else menu.
      if (mainRiderPin != null)
        mainRiderPin.Down(menuButtonn).Up(rideNextNodeB != null ? rideNextNodeB : riderListFirstItemNode != null ? riderListFirstItemNode : menuButtonn);

      // The kudos, take-pull and follow-me buttons form a vertical column with menu above it and
      // the pin or menu below it.
      if (kudosActive)
      {
        kudosButton.Up(menuButtonn).Down(takePullButton);
        takePullButton.Up(kudosButton).Down(followMeButton);
        followMeButton.Up(takePullButton).Down(mainRiderPin != null ? mainRiderPin : menuButtonn);
      }

      // Управление внутри списка.
      if (FindRiderView != null && FindRiderView.Active)
      {
        // Links the rider list items among themselves. The current-values node, the pin (or the
        // change-view target) and the change-view target are passed as the surrounding nodes.
        NavigationNodesFactory.CreateListNavigation(riderListContainerItems, currentValuesViewn , null, 
          mainRiderPin != null ? mainRiderPin : toChangeScreenNode, 
          toChangeScreenNode);
      }

      // Menu is the default selected node. UpdateTopology is called last, after every link has
      // been set.
      navigation.Default = menuButtonn;
      navigation.UpdateTopology();
    }
    
    /// <summary>
    /// Adds both ride-next popup buttons as nodes when the popup exists among the children.
    /// Otherwise both nodes are null, so the kudos fallbacks are used.
    /// </summary>
    private (Node, Node, bool) GetVariantNodes()
    {
      Node nodeA = null;
      Node nodeB = null;
      bool switchA = false;
      Dialog.RideNext.RideNextView rideNextView = GetComponentInChildren<Dialog.RideNext.RideNextView>();
      if (null != rideNextView)
      {
        nodeA = navigation.Add(rideNextView.MainButton.ButtonComponent);
        nodeB = navigation.Add(rideNextView.RightButton.ButtonComponent);
      }
      return (nodeA, nodeB, switchA);
    }

    /// <summary>
    /// While rider search is hidden this returns an empty list and null nodes, so the sort and
    /// first-item fallbacks drop out.
    /// </summary>
    private (List<Node>, Node, Node) GetRiderListNodes()
    {
      if (FindRiderView != null && FindRiderView.Active)
        return NavigationNodesFactory.GetListNodes(navigation, FindRiderView.RidersListView);
      return (new List<Node>(), null, null);
    }
  }
}
