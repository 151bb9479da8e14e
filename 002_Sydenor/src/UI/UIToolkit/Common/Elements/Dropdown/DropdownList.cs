/*
 * Builds a pop-up list of options placed next to a target element and reports clicks through
 * callbacks. Options are plain labels, icon-plus-label rows or checkable rows; each becomes a
 * focusable item in an inner list, and its click callback receives the item's index. The element
 * itself is a zero-sized absolute anchor: on every layout change RefreshPlacement measures the
 * target in the parent's coordinates, picks a side, moves the anchor and pins one edge of the list
 * to it. ReScan builds up/down navigation over the items, and a click can close the dropdown
 * through its screen or by detaching itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Utils;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dropdown {
    public class DropdownList : VisualElement, IDropdown {
        /// <summary>
        /// Auto lets RefreshPlacement choose a side from the available space; the other values
        /// force that side.
        /// </summary>
        public enum Positioning { Above, Bellow, Right, Left, Auto }

        public static string ClassName = "dropdown-list";
        public static string BackgroundClassName = $"{ClassName}__background";
        public static string ListItemClassName = $"{ClassName}__item";
        public static string LabelClassName = $"{ClassName}__label";
        public static string IconClassName = $"{ClassName}__icon";
        public static string CheckboxClassName = $"{ClassName}__checkbox";

        VisualElement IDropdown.Element => this;
        public Action OnCloseAction { get; set; }

        /// <summary>
        /// Invoked when the navigation reports cancel; nothing in this class assigns it, so the
        /// owner must.
        /// </summary>
        public Action CloseDropdown { get; set; }

        /// <summary>
        /// Receives the zero-based index of a label or icon option when it is clicked.
        /// </summary>
        public Action<int> OnSelect { get; set; }

        /// <summary>
        /// Receives the index of a checkable option and the state returned when its checked class
        /// is toggled.
        /// </summary>
        public Action<int, bool> OnCheckableToggle { get; set; }

        public UitkNavigation Navigation { get; private set; }

        public Positioning PositioningMode { get; set; } = Positioning.Auto;

        /// <summary>
        /// Height of a single option.
        /// </summary>
        public float OptionHeight { get; set; } = 80;

        /// <summary>
        /// When true, any click on an option closes the dropdown after that option's callback has
        /// run.
        /// </summary>
        public bool HideOnSelect { get; set; } = true;

        /// <summary>
        /// Offset in pixel from center of target.
        /// </summary>
        public Vector2 PlacementOffset { get; set; } = Vector2.zero;


        /// <summary>
        /// Holds the option items; the element itself is only the anchor that RefreshPlacement
        /// moves.
        /// </summary>
        VisualElement list;
        readonly VisualElement placementTarget;
        
        /// <summary>
        /// With zero size and absolute position, the anchor's top and left mark a single point, and
        /// the absolutely positioned list hangs from it in the chosen direction.
        /// </summary>
        public DropdownList(VisualElement target, float width) {
            placementTarget = target;

            name = "DropdownListAnchor";
            style.width = 0;
            style.height = 0;
            style.position = Position.Absolute;
            style.alignItems = Align.Center;

            list = new VisualElement {
                name = "list",
            };
            list.AddToClassList(ClassName);
            list.style.position = Position.Absolute;
            list.style.minWidth = width;
            Add(list);
            
            // Every layout change re-runs placement, so the list follows the target and its own
            // resolved size.
            RegisterCallback<GeometryChangedEvent>(e => { RefreshPlacement(); });
        }
        
        public DropdownList(VisualElement target, IReadOnlyCollection<string> options, int selected, float width = 0) : this(target, width) {
            SetTextOptions(options, selected);
        }
        
        public DropdownList(VisualElement target, IReadOnlyCollection<string> options, int selected, float width, float optionHeight, IReadOnlyCollection<string> optionImages = null) : this(target, width) {
            // Assigned before any item is built, since AddOption copies OptionHeight into each
            // item's height.
            OptionHeight = optionHeight;
            // Falls back to text-only options when IsNullOrEmpty holds for optionImages, whose
            // default is null.
            if (optionImages.IsNullOrEmpty()) {
                SetTextOptions(options, selected);
                return;
            }
            SetTextIconOptions(options, optionImages, selected);
        }

        public void SetTextOptions(IReadOnlyCollection<string> options, int selected) {
            // Clearing first restarts option indexes at zero, since each option's index is the
            // list's child count at the moment it is added.
            list.Clear();
            for (var i = 0; i < options.Count; i++) {
                AddLabelOption(options.ElementAt(i), i == selected);
            }
        }
        
        public void SetTextIconOptions(IReadOnlyCollection<string> options, IReadOnlyCollection<string> optionImages, int selected) {
            list.Clear();
            for (var i = 0; i < options.Count; i++) {
                // optionImages is read at the same index, so it needs at least as many entries as
                // options.
                AddIconLabelOption(options.ElementAt(i), optionImages.ElementAt(i), i == selected);
            }
        }
        
        public void SetCheckableOptions(IReadOnlyCollection<string> options, IReadOnlyCollection<bool> states) {
            list.Clear();
            // The list is already cleared when this check throws, so a mismatch leaves it empty.
            if (options.Count != states.Count) {
                throw new Exception("Options and states count mismatch");
            }
            for (var i = 0; i < options.Count; i++) {
                AddCheckableOption(options.ElementAt(i), states.ElementAt(i));
            }
        }

        public void AddLabelOption(string text, bool selected) {
            var label = new Label(text);
            label.pickingMode = PickingMode.Ignore;
            label.AddToClassList(LabelClassName);
            // Read before AddOption appends the item, so it equals the item's position in the
            // list: the first option gets 0, the next 1.
            var index = list.childCount;
            AddOption(selected, item => {
                OnSelect?.Invoke(index);
                OptionClicked();
            }, label);
        }

        public void AddIconLabelOption(string text, string iconPath, bool selected) {
            var label = new Label(text);
            label.pickingMode = PickingMode.Ignore;
            label.AddToClassList(LabelClassName);
            var icon = new VisualElement();
            icon.pickingMode = PickingMode.Ignore;
            icon.AddToClassList(IconClassName);
            icon.style.backgroundImage = new StyleBackground(Resources.Load<Sprite>(iconPath));
            var index = list.childCount;
            AddOption(selected, item => {
                OnSelect?.Invoke(index);
                OptionClicked();
            }, icon, label);
        }

        public void AddCheckableOption(string text, bool selected) {
            var label = new Label(text);
            label.pickingMode = PickingMode.Ignore;
            label.AddToClassList(LabelClassName);
            var check = new VisualElement();
            check.pickingMode = PickingMode.Ignore;
            check.AddToClassList(CheckboxClassName);
            if (selected) {
                check.AddToClassList("checked");
            }
            var index = list.childCount;
            // Checkable items never take the selected class, so focus starts at the first item; a
            // click flips the checked class and reports the state ToggleClass returns.
            AddOption(false, item => {
                var state = check.ToggleClass("checked");
                OnCheckableToggle?.Invoke(index, state);
                OptionClicked();
            }, check, label);
        }
        
        /// <summary>
        /// Navigation is created once over the parent, with cancel routed to CloseDropdown; later
        /// calls clear and rebuild the links so added or replaced options are included, then focus
        /// the default item.
        /// </summary>
        public void ReScan() {
            if (Navigation == null) {
                Navigation = new UitkNavigation(parent);
                Navigation.OnCancelPressed += () => CloseDropdown?.Invoke();
            }
            Navigation.Clear();
            SetUpNavigation(Navigation);
            Navigation.SetUp(parent);
            Navigation.FocusDefault();
        }

        void SetUpNavigation(UitkNavigation navigation) {
            // The default item is the first one carrying the selected class, else the first item.
            // Links stop at both ends: the first item has no up target and the last has no down
            // target.
            var item = list.Query().Where(x => x.focusable).ToList();
            var selected = item.FirstOrDefault(x => x.ClassListContains("selected"));
            Navigation.Default = selected ?? item.FirstOrDefault();
            for (int i = 0; i < item.Count; i++) {
                item[i].Navigation(navigation)
                    .Up(i == 0 ? null : item[i - 1])
                    .Down(i == item.Count - 1 ? null : item[i + 1]);
            }
        }

        /// <summary>
        /// Height is copied from OptionHeight now, so changing OptionHeight later leaves existing
        /// items as they are.
        /// </summary>
        void AddOption(bool selected, Action<VisualElement> onClick, params VisualElement[] children) {
            var item = new VisualElement();
            item.AddToClassList(ListItemClassName);
            item.style.height = OptionHeight;
            item.focusable = true;
            if (selected) {
                item.AddToClassList("selected");
            }
            item.Clicked(() => onClick(item));
            children.ForEach(x => item.Add(x));
            list.Add(item);
        }

        /// <summary>
        /// Prefers the owning screen's HideDropdown; outside a screen the dropdown removes itself
        /// from the hierarchy.
        /// </summary>
        void OptionClicked() {
            if (HideOnSelect) {
                var screen = UitkScreen.GetScreen(panel);
                if (screen != null) {
                    screen.HideDropdown();
                } else {
                    RemoveFromHierarchy();
                }
            }
        }

        public void RefreshPlacement() {
            // Placement needs both a target and a panel; until the element is attached nothing is
            // moved.
            if (placementTarget == null || panel == null) {
                return;
            }
            var targetRect = placementTarget.ChangeCoordinatesTo(parent, placementTarget.contentRect);
            // Before layout resolves, size is estimated: five options at the default 80 give a
            // height of 400, and width falls back to the minimum width set in the constructor.
            var listHeight = list.resolvedStyle.height > 0 ? list.resolvedStyle.height : OptionHeight * list.childCount;

            var listWidth = list.resolvedStyle.width > 0
                ? list.resolvedStyle.width
                : list.style.minWidth.value.value;

            var topSpace = targetRect.yMin;
            var bottomSpace = parent.contentRect.height - targetRect.yMax;
            
            var placement = PositioningMode;
            // Auto goes to a side only when neither above nor below fits; otherwise the larger gap
            // wins, with ties going below. Example: target spanning y 100 to 150 in a 1000-high
            // parent with a 400-high list: top 100 is short but bottom 850 fits, and 850 > 100
            // picks Bellow.
            if (placement == Positioning.Auto) {
                if (topSpace < listHeight && bottomSpace < listHeight) {
                    var rightSpace = parent.contentRect.width - targetRect.xMax;
                    // Right is chosen only when the space right of the target exceeds the list
                    // width; otherwise Left, even if that side is also too narrow.
                    placement = rightSpace > listWidth ? Positioning.Right : Positioning.Left;
                } else {
                    placement = topSpace > bottomSpace ? Positioning.Above : Positioning.Bellow;
                }
            }
            if (placement == Positioning.Right || placement == Positioning.Left) {
                // Centers the list on the target vertically: the anchor's top is the target's
                // middle minus half the list height.
                var centerY = targetRect.yMin + targetRect.height / 2;
                var offset = listHeight / 2;
                style.top = centerY - offset;
                list.style.top = 0;
                list.style.bottom = StyleKeyword.Auto;
            } else if (placement == Positioning.Above || placement == Positioning.Bellow) {
                // PlacementOffset.x is used only in vertical placements, shifting the anchor from
                // the target's horizontal center.
                style.left = targetRect.x + targetRect.width / 2 + PlacementOffset.x;
                list.style.left = StyleKeyword.Auto;
                list.style.right = StyleKeyword.Auto;
            }
            if (placement == Positioning.Right) {
                // Leaves a gap of 16 plus the target's right padding; pinning the list's left edge
                // to the anchor makes it extend rightward.
                style.left = targetRect.xMax + placementTarget.resolvedStyle.paddingRight + 16;
                list.style.left = 0;
                list.style.right = StyleKeyword.Auto;
            } else if (placement == Positioning.Left) {
                // Mirror of Right, also using the right padding; pinning the list's right edge to
                // the anchor makes it extend leftward.
                style.left = targetRect.xMin - placementTarget.resolvedStyle.paddingRight - 16;
                list.style.right = 0;
                list.style.left = StyleKeyword.Auto;
            } else if (placement == Positioning.Bellow) {
                // PlacementOffset.y is added below and subtracted above, so a positive value
                // widens the gap from the target in both cases.
                style.top = targetRect.yMax + PlacementOffset.y;
                list.style.bottom = StyleKeyword.Auto;
                list.style.top = 0;
            } else { // Above
                // Pinning the list's bottom to the anchor makes it grow upward from the target's
                // top edge.
                style.top = targetRect.yMin - PlacementOffset.y;
                list.style.top = StyleKeyword.Auto;
                list.style.bottom = 0;
            }
        }
    }
}
