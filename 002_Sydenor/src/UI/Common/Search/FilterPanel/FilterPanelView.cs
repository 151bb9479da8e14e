/*
 * Builds a scrolling side filter panel out of stacked sections and connects them for directional
 * navigation. Subclasses add sections during setup through AddSection or CreateSliderSection. A
 * section's SizeChanged sets NeedsLayoutChildren, and LayoutChildren then stacks every section
 * from the top down and sizes the scroll content to fit. The action button raises FilterSubmitted.
 * The reset button clears every list in tagLists before raising ResetButtonClicked.
 * UpdateNavigation links the close node, each IFilterSection and the control buttons into one
 * vertical loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Search.FilterPanel
{
  public abstract class FilterPanelView : SidePanelView
  {
    public Action FilterSubmitted;
    public Action ResetButtonClicked;
    protected bool listeningEnabled;

    private readonly List<UIRect> sections = new List<UIRect>();
    protected readonly List<TagListView> tagLists = new List<TagListView>();

    protected override void Initialize()
    {
      base.Initialize();
      SetButtonTexts(
        I18n.Get("SearchFilterShowButton"),
        I18n.Get("SearchFilterClearButton"));
    }

    protected override void OnResetButton()
    {
      tagLists.ForEach(list => list.ClearSelection());
      ResetButtonClicked?.Invoke();
    }

    protected override void OnActionButton()
    {
      FilterSubmitted?.Invoke();
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      // The running top is carried through the fold, so each section starts at the previous
      // section's Bottom, and the last Bottom becomes the content height. Width is set and
      // children are laid out before Top is assigned, so the Bottom read afterwards reflects the
      // height at the new width.
      ScrollViewContentHeight = sections.Aggregate(0f, (top, section) =>
      {
        section.Width = Width;
        section.LayoutChildrenIfNeeded();
        section.Top = top;
        section.Left = 0f;
        return section.Bottom;
      });
    }

    protected SectionView AddSection(string goName, string titleText, UIRect nextToTitleItem = null)
    {
      var section = Create<SectionView>(ContentTransform, goName);
      section.SetTitle(titleText, nextToTitleItem);
      // A section changing size flags this panel for layout, so the stacking above runs again.
      section.SizeChanged = () => NeedsLayoutChildren = true;
      section.NeedsNavigationUpdate = NeedsUpdateNavigation;
      // The first section gets no separator, so only the gaps between sections show one.
      if (sections.Count > 0)
      {
        CreateSeparator(section.transform, SeparatorAnchor.Top);
      }

      sections.Add(section);
      return section;
    }

    protected RangeSliderView CreateSliderSection(string goName, string titleText)
    {
      var section = AddSection("Section_" + goName, titleText);
      var rangeSlider = Create<RangeSliderView>(goName);
      rangeSlider.ValueChanged += OnSlidersChanged;
      section.AddItem(rangeSlider);
      return rangeSlider;
    }

    protected PanelSwitchItem CreateSwitchItem(Transform transform, string localazyKey,
      UnityAction<bool> onValueChanged)
    {
      var item = CreateItem<PanelSwitchItem>(transform, localazyKey);
      item.OnValueChanged.AddListener(onValueChanged);
      return item;
    }

    private T CreateItem<T>(Transform transform, string localazyKey) where T : PanelSettingsItem
    {
      var item = Create<T>(transform, "item");
      item.Title = I18n.Get(localazyKey);
      return item;
    }

    protected virtual void OnSlidersChanged(float? min, float? max)
    {
    }

    protected virtual void OnTagsChanged(FilterButtonExtraCrossView button)
    {
    }

    public override void UpdateNavigation(UINavigation navigation)
    {
      if (navigation == null || !navigation.enabled) return;

      // Only sections implementing IFilterSection take part, and borderNodes is built from this
      // same list, so index i refers to the same section in both.
      var allSections = sections.OfType<IFilterSection>().ToList();

      var closeNode = GetCloseNode(navigation);
      var borderNodes = allSections.Select(sect => sect.GetBorderNodes(navigation)).ToList();
      var (resetNode, actionNode) = ControlButtonsNavigation(navigation);

      // This needs at least one IFilterSection, because First throws on an empty list.
      closeNode.Down(borderNodes.First().Top);
      for (var i = 0; i < borderNodes.Count; i++)
      {
        // Each section's upward neighbour is the previous section's Bottom node, or the close node
        // for the first section. Its downward neighbour is the next section's Top node, or for the
        // last section the reset node, falling back to the action node.
        allSections[i].Navigation(navigation,
          new Node.NavBox(
            i > 0 ? borderNodes[i - 1].Bottom : closeNode,
            null,
            i < borderNodes.Count - 1 ? borderNodes[i + 1].Top : resetNode ?? actionNode,
            null),
          Content.RectTransform, i == borderNodes.Count - 1);
      }

      // From either button, Up goes into the content, sideways moves between the two buttons, and
      // Down wraps to the close node. The close node's Up returns to them, which closes the loop.
      actionNode
        ?.Up(Content.RectTransform).Right(resetNode)
        .Down(closeNode);
      resetNode?.Up(Content.RectTransform).Left(actionNode).Down(closeNode);
      closeNode.Up(resetNode ?? actionNode);
    }
  }
}
