/*
 * Shows an overlay for choosing a sort key and sort order, and reports the choice through
 * OnSortApply. SetSort must be called once the views are loaded. It rebuilds one
 * SortingScreenButton per supported key, re-links navigation and syncs the ascending/descending
 * toggle to the given settings. Clicking a key or flipping the toggle only edits the private sort
 * copy through With. Apply sends that copy to OnSortApply, Reset first restores sort.Default and
 * sends it, and both then close the screen, as the close and background buttons also do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Sort;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using static Sydenor.UI.Common.ScreenSystem.Screens;

namespace Sydenor.UI.UIToolkit.Search.Sort
{
  public class SortingScreen : UitkScreen, IScaling<DashboardScaling>
  {
    private ToggleButtonGroup orderSwitch;
    private Button closeButton, applyButton, resetButton, backgroundButton;
    private SortingScreenButton[] sortingItems;
    private VisualElement scrollList;
    private int nSortingOptions;

    private SortSettings sort;
    private readonly SortOrder initialSortOrder;

    private VisualTreeAsset sortingButtonTemplate;

    protected Common.UitkNavigation navigation;

    public Action<SortSettings> OnSortApply;

    protected override bool ApplySafeRightOffset => true;

    public override void OnEscape()
    {
      Close();
    }

    protected override void LoadViews()
    {
      base.LoadViews();
      closeButton = root.AssertQ<Button>("CloseButton");
      backgroundButton = root.AssertQ<Button>("BackgroundButton");
      applyButton = root.AssertQ<Button>("ApplyButton");
      resetButton = root.AssertQ<Button>("ResetButton");
      orderSwitch = root.AssertQ<ToggleButtonGroup>("Switch");
      scrollList = root.AssertQ("SortingOptionsScrollView");
      // The template is read from the scroll view's first child here, before PopulateSortingItems
      // clears the list. This lets later rebuilds still clone it.
      sortingButtonTemplate = scrollList[0].GetTemplate();
      orderSwitch.RegisterValueChangedCallback(evt => OnOrderSwitchChanged(evt.newValue));
      // A submit on the focused toggle flips the order, and stopping propagation keeps that event
      // from travelling further.
      orderSwitch.RegisterCallback<NavigationSubmitEvent>(evt =>
      {
        ToggleSection();
        evt.StopPropagation();
      }, TrickleDown.NoTrickleDown);
      closeButton.Clicked(Close);
      backgroundButton.Clicked(Close);
      applyButton.Clicked(() =>
      {
        OnSortApply?.Invoke(sort);
        Close();
      });
      resetButton.Clicked(() =>
      {
        // Reset takes effect at once: the default settings go to OnSortApply without a separate
        // Apply.
        ResetSort();
        OnSortApply?.Invoke(sort);
        Close();
      });
    }

    private void ToggleSection()
    {
      var order = GetActiveSortOrder();
      // Flips between the two orders; any other value falls back to Descending.
      var activeOrderType = order switch
      {
        SortOrder.Ascending => SortOrder.Descending,
        SortOrder.Descending => SortOrder.Ascending,
        _ => SortOrder.Descending
      };
      SetOrderType(activeOrderType);
    }

    private SortOrder GetActiveSortOrder()
    {
      var active = orderSwitch.value;
      // In the two-option toggle, option 0 means Ascending and option 1 Descending. With neither
      // set, it reports Ascending.
      if (active[0])
        return SortOrder.Ascending;
      if (active[1])
        return SortOrder.Descending;
      return SortOrder.Ascending;
    }

    private void OnOrderSwitchChanged(ToggleButtonGroupState evtNewValue)
    {
      Span<int> span = stackalloc int[evtNewValue.length];
      var activeOptions = evtNewValue.GetActiveOptions(span);
      // Only the first active option counts: index 0 is Ascending and any other index is
      // Descending.
      var value = activeOptions[0];

      SortOrder orderType;

      if (value == 0)
        orderType = SortOrder.Ascending;
      else
        orderType = SortOrder.Descending;

      SetOrderType(orderType);
    }

    private void SetInitialOrder(int orderId)
    {
      // Sets a one-hot mask over two options; for example, orderId 1 gives mask 2, which selects
      // the second button. The no-notify setter keeps OnOrderSwitchChanged from firing again.
      orderSwitch.SetValueWithoutNotify(new ToggleButtonGroupState((ulong)(1 << orderId), 2));
    }

    private void PopulateSortingItems(IReadOnlyList<string> keys)
    {
      scrollList.Clear();

      nSortingOptions = keys.Count;
      sortingItems = new SortingScreenButton[nSortingOptions];
      var ind = 0;
      foreach (var sortingKey in keys)
      {
        var buttonIcon = Resources.Load<Sprite>(GetButtonIcon(sortingKey));
        var sortingScreenButton = new SortingScreenButton(sortingButtonTemplate.CloneTree(), buttonIcon, sortingKey,
          () => SelectedOrderType(sortingKey));
        scrollList.Add(sortingScreenButton.Root);
        sortingItems[ind] = sortingScreenButton;
        ind++;
      }
    }

    protected override void SetUpNavigation(Common.UitkNavigation navigation)
    {
      this.navigation = navigation;
      // Close wraps up to Apply and down to the toggle, closing the loop that RebuildNavigation
      // completes.
      navigation.Default = closeButton;
      closeButton.Navigation(navigation)
        .Up(applyButton)
        .Down(orderSwitch);
    }

    private void RebuildNavigation()
    {
      var scrollList = root.AssertQ("SortingOptionsScrollView");
      // Relies on each item contributing one Button, in list order. With no keys, buttons[0] is
      // out of range, so at least one key is needed.
      var buttons = scrollList.Query<Button>().ToList().Cast<VisualElement>().ToArray();
      for (var i = 0; i < nSortingOptions; i++)
      {
        // Builds a vertical chain; with 3 keys, button 0 goes up to the toggle, button 1 sits
        // between 0 and 2, and button 2 goes down to Apply.
        var above = i == 0 ? orderSwitch : buttons[i - 1];
        var under = i == nSortingOptions - 1 ? applyButton : buttons[i + 1];
        buttons[i].Navigation(navigation)
          .Up(above)
          .Down(under);
      }

      orderSwitch.Navigation(navigation)
        .Up(closeButton)
        .Down(buttons[0]);
      // Apply and Reset both lead up to the last key and down to Close, so the list wraps around.
      resetButton.Navigation(navigation)
        .Left(applyButton)
        .Down(closeButton)
        .Up(buttons[nSortingOptions - 1]);
      applyButton.Navigation(navigation)
        .Right(resetButton)
        .Down(closeButton)
        .Up(buttons[nSortingOptions - 1]);
    }

    protected override void Awake()
    {
      base.Awake();
      IsOverlayScreen = true;
    }

    private static string GetButtonIcon(string sortKey)
    {
      // Keys mapped to null, and any unlisted key, get no icon path.
      return sortKey switch
      {
        "duration" => null,
        "difficulty" => null,
        "latest" => null,
        "rating" => "Images/Design3/MainScreen/Search/icon-rating",
        "distance" => "Images/Design3/MainScreen/Search/icon-distance",
        "eta" => "Images/Design3/MainScreen/Search/icon-time",
        "elevation" => "Images/Design3/MainScreen/Search/icon-elevation",
        "onlineRiders" => "Images/Design3/MainScreen/Search/icon-riders",
        "name" => "Images/Design3/MainScreen/Search/icon-name",
        "published_at" => "Images/Design3/MainScreen/Search/icon-event",
        _ => null
      };
    }

    public void SetSort(SortSettings aSort)
    {
      sort = aSort;
      // Items are rebuilt before navigation, which indexes the new buttons. The order is set only
      // after sort is assigned, because SetOrderType builds on it.
      PopulateSortingItems(sort.Options.SupportedSortKeys);
      RebuildNavigation();

      SetOrderType(sort.SortOrder);

      ResetSortingButtonsVisualState();
      SetAsActiveSortingButton(aSort.SortKey);
    }

    private void SetOrderType(SortOrder sortOrder)
    {
      var orderToggleState = sortOrder == SortOrder.Ascending ? 0 : 1;
      SetInitialOrder(orderToggleState);

      sort = sort.With(sortOrder: sortOrder);
    }

    private void SelectedOrderType(string sortKey)
    {
      // Only the key changes; the order and the toggle stay as they are.
      sort = sort.With(sortKey: sortKey);
      SetAsActiveSortingButton(sortKey);
    }

    private void ResetSort()
    {
      sort = sort.Default;
      SetOrderType(initialSortOrder);
      ResetSortingButtonsVisualState();
    }

    private void ResetSortingButtonsVisualState()
    {
      foreach (var button in sortingItems)
      {
        button.ResetSelection();
      }
    }

    private void SetAsActiveSortingButton(string sortingButtonKey)
    {
      foreach (var button in sortingItems)
      {
        button.UpdateVisualState(sortingButtonKey);
      }
    }
  }
}
