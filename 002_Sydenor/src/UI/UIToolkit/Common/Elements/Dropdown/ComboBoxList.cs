/*
 * Shows a pop-up list of options over a whole UI panel. The element itself is a full-size
 * transparent backdrop that closes the list when clicked, and it holds a zero-size anchor that
 * carries the actual list. Open attaches the element to the panel root of the given element,
 * removing any other such list first, and positions the anchor beside that element. Options are
 * built either as plain labels that report their index through OnSelect, or as checkable rows that
 * report index and state through OnCheckableToggle. A click on either kind closes the list when
 * HideOnSelect is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dropdown
{
    public class ComboBoxList : VisualElement
    {
        public static string className = "combobox-list";
        public static string backgroundClassName = className + "__background";
        public static string listItemClassName = className + "__item";
        public static string labelClassName = className + "__label";
        public static string checkboxClassName = className + "__checkbox";

        private VisualElement listAnchor;
        private VisualElement list;
        private VisualElement placementParent;

        public Action OnHide { get; set; }
        public bool HideOnSelect { get; set; } = true;
        
        public Action<int> OnSelect { get; set; }
        public Action<int, bool> OnCheckableToggle { get; set; }
        
        public Vector2 PlacementOffset { get; set; } = Vector2.zero;
        
        /// <summary>
        /// The parent must be attached to a panel; otherwise FindRoot gives null and the list is
        /// not shown, even though placementParent has already been stored.
        /// </summary>
        public void Open(VisualElement parent)
        {
            placementParent = parent;
            var root = FindRoot(parent);
            if (root == null)
            {
                Debug.LogError($"Couldn't find root of element {parent.name}");
                return;
            }

            //There should be only one combobox open in the game
            root.Q<ComboBoxList>()?.RemoveFromHierarchy();
            
            // Placement runs before the list joins the root, and runs again from the
            // GeometryChangedEvent handler once layout resolves.
            PlaceNextToParent(parent, root);

            root.Add(this);
        }

        public ComboBoxList(float width)
        {
            name = "comboBoxList";

            AddToClassList(backgroundClassName);
            style.flexGrow = 1;
            style.position = Position.Absolute;
            style.top = style.left = style.right = style.bottom = 0;

            // Clicks that reach the backdrop, meaning outside any option, close the list; option
            // rows stop propagation, so their clicks never get here.
            RegisterCallback<ClickEvent>(e =>
            {
                RemoveFromHierarchy();
                OnHide?.Invoke();
                e.StopPropagation();
            });

            // The anchor has zero size and sits at the point computed in PlaceNextToParent; the
            // list hangs off it, upwards or downwards depending on which side has more room.
            listAnchor = new VisualElement
            {
                name = "listAnchor",
                style =
                {
                    width = 0, 
                    height = 0,
                    position = Position.Absolute,
                    alignItems = Align.FlexEnd
                }
            };

            Add(listAnchor);

            list = new VisualElement {name = "list"};
            list.AddToClassList(className);
            list.style.position = Position.Absolute;
            list.style.minWidth = width;
            listAnchor.Add(list);

            // Re-places the list whenever this element's layout changes, so its position follows
            // the parent after the first layout pass.
            RegisterCallback<GeometryChangedEvent>(e =>
            {
                if (placementParent != null)
                    PlaceNextToParent(placementParent, FindRoot(placementParent));
            });
        }

        public ComboBoxList(IReadOnlyCollection<string> options, int selected, float width) : this(width)
        {
            SetTextOptions(options, selected);
        }

        public void SetTextOptions(IReadOnlyCollection<string> options, int selected)
        {
            list.Clear();

            // Only the option whose index equals selected gets the selected class; a value outside
            // the range, such as -1, marks none.
            for (var i = 0; i < options.Count; i++)
            {
                AddLabelOption(options.ElementAt(i), i == selected);
            }
        }

        public void SetCheckableOptions(IReadOnlyCollection<string> options, IReadOnlyCollection<bool> states)
        {
            // The list is emptied before the count check, so a mismatch leaves it with no options.
            list.Clear();
            
            if (options.Count != states.Count)
                throw new Exception("Options and states count mismatch");

            for (var i = 0; i < options.Count; i++)
            {
                AddCheckableOption(options.ElementAt(i), states.ElementAt(i));
            }
        }

        public void AddLabelOption(string text, bool selected)
        {
            var label = new Label(text);
            label.pickingMode = PickingMode.Ignore;
            label.AddToClassList(labelClassName);

            // The index is the row's position at creation time, captured before AddOption appends
            // the row; after SetTextOptions clears the list, indexes start again at 0.
            var index = list.childCount;
            AddOption(selected, item =>
            {
                OnSelect?.Invoke(index);
                OptionClicked();
            }, label);
        }

        public void AddCheckableOption(string text, bool selected)
        {
            var label = new Label(text);
            label.pickingMode = PickingMode.Ignore;
            label.AddToClassList(labelClassName);

            var check = new VisualElement();
            check.pickingMode = PickingMode.Ignore;
            check.AddToClassList(checkboxClassName);
            if(selected)
                check.AddToClassList("checked");

            var index = list.childCount;
            // Checkable rows never get the selected class; their state is shown only by the
            // checkbox's checked class.
            AddOption(false, item => 
            { 
                // The bool passed on is whatever ToggleClass returns for the checked class after
                // flipping it.
                OnCheckableToggle?.Invoke(index, check.ToggleClass("checked"));
                OptionClicked();
            }, check, label);
        }

        private void AddOption(bool selected, Action<VisualElement> onClick, params VisualElement[] children)
        {
            var item = new VisualElement();
            item.AddToClassList(listItemClassName);
            
            if (selected)
                item.AddToClassList("selected");
            
            // Stopping propagation keeps the click from reaching the backdrop handler, so
            // HideOnSelect alone decides whether the list closes.
            item.RegisterCallback<ClickEvent>(e =>
            {
                onClick(item);
                e.StopPropagation();
            });
            
            children.ForEach(x => item.Add(x));
            
            list.Add(item);
        }

        private void OptionClicked()
        {
            if(!HideOnSelect)
                return;

            RemoveFromHierarchy();
            OnHide?.Invoke();
        }

        private void PlaceNextToParent(VisualElement parent, VisualElement root)
        {
            if (parent == null || root == null)
                return;

            var l = parent.worldBound;

            // Horizontally the anchor sits at the parent's centre plus PlacementOffset.x, in world
            // coordinates.
            listAnchor.style.left = l.x + l.width / 2 + PlacementOffset.x;
            
            var spaceTop = parent.worldBound.y;
            var spaceBottom = root.resolvedStyle.height - parent.worldBound.yMax;
 
            // The list opens towards the side with more room. Example: a parent spanning y 600 to
            // 640 in an 800-high root gives spaceTop 600 and spaceBottom 160, so the list grows
            // upwards with its bottom at the parent's top edge.
            if (spaceTop > spaceBottom)
            {
                listAnchor.style.top = parent.worldBound.y - PlacementOffset.y;
                list.style.bottom = 0;
            }
            else
            {
                listAnchor.style.top = l.yMax + PlacementOffset.y;
                list.style.top = 0;
            }
        }

        /// <summary>
        /// Returns null when the element is not attached to a panel.
        /// </summary>
        public static VisualElement FindRoot(VisualElement obj)
        {
            return obj.panel?.visualTree;
        }
    }
}
