/*
 * Keeps keyboard, gamepad and TV remote focus on a UI screen and moves a highlight frame onto the
 * focused item. Selectables are registered as Nodes in Map, and UpdateTopology then builds the Tab
 * order from the nodes that have TabNavigation set. Each frame Update reads the EventSystem
 * selection and turns it into a Node. That Node is pushed onto the history list, whose last valid
 * entry is Selected. FocusChange then takes a UINavigationContainer from the cache, positions or
 * animates it over the item, and scrolls any enclosing list or scroll view. ActiveInternal is the
 * shared on/off state: platform mode, mouse input and the Tab or navigation-trigger events
 * subscribed in OnEnable flip it, and it also toggles every node and the current container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using JetBrains.Annotations;
using NLog;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.Workout.Common;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using ILogger = NLog.ILogger;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigation : UIBehaviour
    {
        #region inspector

        /// <summary>
        /// Only HackScrollView reads this flag; when it is false, that method returns at once.
        /// </summary>
        public bool UseScrollViewHack = true;

        public bool AnimateTransition   = true;
        public float AnimationDuration  = 0.13f;
        /// <summary>
        /// UpdatePositionAndSize animates only when the container's current position is closer than
        /// this to the target. A 600-unit jump with the default of 500 snaps straight to the target
        /// instead.
        /// </summary>
        public int MaxAnimatedDistance = 500; // in case of going back this can be huge.

        /// <summary>
        /// Margins that HackScrollView adds around the item before scrolling. With the defaults, an
        /// item at (100,200) of size (50,30) becomes the rect (90,190) of size (70,50), which is 10
        /// units extra on each side.
        /// </summary>
        public Vector2 ListLeftUpOverScroll   = DefaultScrollViewNavigationLeftUpOverScroll;
        public Vector2 ListRightDownOverScroll = DefaultScrollViewNavigationRightDownOverScroll;

        #endregion

        // Navigation state
        public Action       FocusChanged;
        /// <summary>
        /// The container that last framed a selection. UpdatePositionAndSize copies its position,
        /// size and scale into a different container so the animation starts from where the frame
        /// was.
        /// </summary>
        private UINavigationContainer currentContainer;
        /// <summary>
        /// Last GameObject handled by HandleSelectedChanged. Comparing against it detects a
        /// selection change and decides whether the click sound plays.
        /// </summary>
        private GameObject selectedGameObject;

        /// <summary>
        /// Static, so it is shared by every instance. Whenever Update sees a different top screen
        /// than the last one any instance recorded, ScreenChanged re-applies the selection.
        /// </summary>
        private static BaseScreen currentScreen;
        /// <summary>
        /// ReEnable sets this to negative infinity, so the next HandleSelectedChanged always sees a
        /// position change and refreshes the container.
        /// </summary>
        private Vector2 lastPosition;

        /// <summary>
        /// When non-zero, UpdatePositionAndSize writes this into the container's local z after
        /// every placement.
        /// </summary>
        public float PositionZ;

        /// <summary>
        /// All UI, which is added to the navigation flow.
        /// Do not use this map to get nodes from the outside
        /// Use the UINavigation.Add() method instead
        /// </summary>
        public readonly OrderedDictionary Map = new OrderedDictionary();

        /// <summary>
        /// Supplies the container for each node beneath this transform. FocusChange hides every
        /// cached container before showing the one for the new selection.
        /// </summary>
        private readonly UINavigationContainerCache containerCache = new UINavigationContainerCache();

        /// <summary>
        /// Nodes with TabNavigation, sorted by Index. It is rebuilt only by UpdateTopology, so
        /// nodes added later are not reached by Tab until that runs again.
        /// </summary>
        private List<Node> tabMap = new List<Node>();
        private SoundsController soundsController;

        /// <summary>
        /// Reading prunes stale history entries and falls back to Default. Writing moves the node
        /// to the end of history, so each node appears in it at most once.
        /// </summary>
        public Node Selected
        {
            get => HistoryLast();
            private set => HistoryPush(value);
        }

        public Node Default { get; set; }

        private enum NavigationMode
        {
            /// <summary>
            /// Navigation is always running, e.g. TvOS
            /// </summary>
            Always,
            /// <summary>
            /// Running only when:
            /// - pressing arrow, enter or navigation buttons (A, B, X, Y)
            /// - mouse events while navigation is actually active
            /// </summary>
            KeysOnly,
            /// <summary>
            /// Mobile
            /// Never, mean deactivate and disable this component.
            /// </summary>
            Never
        }

        /// <summary>
        /// Evaluated on every access from Platform.Type(). Mobile gets Never, TvOS gets Always, and
        /// every other platform gets KeysOnly.
        /// </summary>
        private static NavigationMode PlatformMode =>
            Platform.Type() switch
            {
                PlatformType.Mobile => NavigationMode.Never,
                PlatformType.TvOS => NavigationMode.Always,
                _ => NavigationMode.KeysOnly
            };

        public static readonly Color DefaultBaseColor = Colors.Blue;
        private static readonly Vector2 DefaultScrollViewNavigationLeftUpOverScroll = new Vector2(-10, -10);
        private static readonly Vector2 DefaultScrollViewNavigationRightDownOverScroll = new Vector2(10, 10);
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private bool active = true;

        /// <summary>
        /// External switch. Turning it off forces ActiveInternal off, and while it stays off,
        /// ActiveInternal refuses to turn back on.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                if (active == value)
                {
                    return;
                }
                active = value;

                // Visibility is default deactivate navigation
                ActiveInternal = active;
            }
        }

        private bool isActiveInternal = true;

        public bool ActiveInternal
        {
            get => isActiveInternal;
            private set
            {
                // Requests to switch on are ignored while Active is false; requests to switch off
                // always pass.
                if (!Active & value)
                {
                    return;
                }
                // Node.Enable is pushed to all nodes only on an actual change. The container
                // toggle below runs on every assignment, so setting the same value again still
                // re-applies the container state.
                if (isActiveInternal != value)
                {
                    isActiveInternal = value;
                    // set all enable for the node
                    foreach (DictionaryEntry element in Map)
                    {
                        var node = (Node)element.Value;
                        node.Enable = value;
                    }
                }

                // NOTE: keep current selection on deactivation to not reset the container position later
                ToggleCurrentContainer(value);
            }
        }

        // Add UI, which should be part of the navigation flow
        public Node Add(Selectable selectable, string type = null, bool tabNavigation = true, Color? baseColor = null, Node.ModePreset modePreset = null)
        {
            // Null selectables are ignored, and callers get null back.
            if (selectable == null)
            {
                return null;
            }
            var rect = selectable.GetComponent<UIRect>();

            // A rect that is already registered returns its existing node, and the new type, tab,
            // color and preset arguments are not applied.
            if (Map.Contains(rect))
            {
                return (Node)Map[rect];
            }

            var node = new Node(this, selectable, type, tabNavigation, baseColor, modePreset);
            Map.Add(rect, node);

            // A new node's container starts inactive. It is shown later by Select or FocusChange
            // once the node is actually selected.
            var container = GetContainer(node);
            if (container != null)
            {
                container.Active = false;
                container.InitSubItems(node);
            }

            return node;
        }

        /// <summary>
        /// Remove all items. Is useful if you want to re-init from scratch, e.g. when loading a modal screen.
        /// </summary>
        public void Clear()
        {
            // Only the node map is emptied; history and tabMap are kept. Because HistoryLast
            // requires a history entry's rect to still be in Map, Selected falls back to Default
            // right afterwards.
            Map.Clear();
        }

        public static void SetNavigation(Selectable selectable, UnityEngine.UI.Navigation.Mode mode)
        {
            // Selectable.navigation is a struct, so it is copied, changed and assigned back;
            // changing the copy alone would have no effect.
            var nav = selectable.navigation;
            nav.mode         = mode;
            selectable.navigation = nav;
        }

        /// <summary>
        /// Mobile turns this component off. KeysOnly starts inactive until a navigation key fires
        /// HandleNavigationActivation, and Always leaves navigation active.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            soundsController = FindObjectOfType<SoundsController>();
            UitkNavigation.SoundsController = soundsController;
            switch (PlatformMode)
            {
                case NavigationMode.Never:
                    enabled        = false;
                    ActiveInternal = false;
                    return;
                case NavigationMode.KeysOnly:
                    ActiveInternal = false;
                    break;
                default:
                    // NavigationMode.Always, keep state ActiveInternal
                    break;
            }
        }

        /// <summary>
        /// Call this after registering nodes. It rebuilds the Tab order and, if neither history nor
        /// Default yields a valid node, logs a warning and deactivates navigation.
        /// </summary>
        public void UpdateTopology()
        {
            var elements = new List<Node>();
            foreach (DictionaryEntry element in Map)
            {
                var node = (Node)element.Value;
                elements.Add(node);
            }

            tabMap = elements.Where(node => node.TabNavigation).ToList();
            // List.Sort is not stable, so nodes with equal Index may come out in any order.
            tabMap.Sort((a, b) => a.Index.CompareTo(b.Index));

            if (IsValid(Selected))
            {
                var container = GetContainer(Selected);
                // fix to correct container radius position refresh, as it goes weird after add children to container option
                if(container != null) container.SetBordersWithRadius();
            }
            else
            {
                Log.Warn("Navigation: no default node set");
                ActiveInternal = false;
            }
        }

        /// <summary>
        /// Deselect empties history and turns ActiveInternal off, so the node becomes the only
        /// history entry. Navigation turns back on in Update, once TryGetSelectedPosition finds the
        /// item on screen.
        /// </summary>
        public void Select(Node node)
        {
            Deselect();
            node.Selectable.Select();
            Selected = node;

            currentContainer = GetContainer(node);
            if (currentContainer == null)
            {
                return;
            }
            currentContainer.Active = true;
            currentContainer.OnFocus(node);
            UpdatePositionAndSize(currentContainer);
        }

        #region HandleSubmitInput
        
        /// <summary>
        /// Cycles through tabMap with wrap-around. With three tab nodes and the third selected,
        /// (2+1)%3 gives 0, the first node. A Selected node that is not in tabMap gives IndexOf -1,
        /// which also lands on 0.
        /// </summary>
        private Node GetNextTabItem()
        {
            if (tabMap.Count == 0)
            {
                return null;
            }

            UIRect cur = Selected.Rect;
            // While an active dropdown item has focus, Tab keeps that item instead of leaving the
            // open dropdown.
            if (cur is UIDropdownItem { ActiveInHierarchy: true })
            {
                return Selected;        // dropdown item selected
            }
            
            int nextId = (tabMap.IndexOf(Selected) + 1) % tabMap.Count;
            return tabMap[nextId];
        }
        
        #endregion
        
        /// <summary>
        /// Re-places the current container over its target even when the selection has not changed,
        /// for example after the target resized.
        /// </summary>
        public void RefreshSelectionContainer()
        {
            // force sizing container
            UpdatePositionAndSize(currentContainer);
        }

        /// <summary>
        /// Returns null for a missing or destroyed node; otherwise the cache resolves the container
        /// for the node relative to this transform.
        /// </summary>
        [CanBeNull]
        private UINavigationContainer GetContainer(Node node)
        {
            if (!IsValid(node))
            {
                return null;
            }
            return containerCache.GetContainer(node, transform);
        }

        private void ToggleCurrentContainer(bool enable)
        {
            // Only a Selected node that converts to true yields a container; otherwise the toggle
            // does nothing.
            UINavigationContainer container = (bool)Selected ? GetContainer(Selected) : null;

            if (!container)
            {
                return;
            }
            // OnDefocus fires only when an active container is turned off, so repeated
            // deactivations do not defocus twice.
            if (!enable && container.Active)
            {
                container.OnDefocus(Selected);
            }
            container.Active = enable;
        }

        /// <summary>
        /// Unknown rects are registered on the fly with default options, which is how items
        /// selected by mouse join the map. If the rect has no Selectable, Add returns null and
        /// nothing is stored under it.
        /// </summary>
        private Node GetNode(UIRect rect)
        {
            if (rect == null)
            {
                return null;
            }

            if (!Map.Contains(rect))
            {
                Add(rect.GetComponent<Selectable>());
            }

            return (Node)Map[rect];
        }

        /// <summary>
        /// The old container is defocused before history is cleared, because GetContainer(Selected)
        /// depends on history. Afterwards Selected falls back to Default.
        /// </summary>
        public void Deselect()
        {
            UINavigationContainer container = GetContainer(Selected);
            if (container != null)
            {
                container.OnDefocus(Selected);
            }

            history.Clear();
            ActiveInternal = false;
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Manage the navigation logic
        protected void Update()
        {
            // Nothing runs while there is neither a history entry nor a Default node.
            if (!Selected)
            {
                return;
            }

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }

            BaseScreen scr = GetScreen();
            // When this screen is missing or covered by another, the frame is hidden and no
            // selection is processed.
            if ((scr == null) || !(scr.IsOnTop))
            {
                ToggleCurrentContainer(false);
                return;
            }

            HandleScreenChanged(scr);
            HandleMouseInteractions(eventSystem);

            // Order matters: mouse input may switch navigation off first, then an empty or
            // inactive EventSystem selection is restored from Selected. Only after that is it
            // decided whether to stop or to refresh the frame.
            GameObject currentSelectedGameObject = GetSelectedFromEventSystem(eventSystem);

            if (HandleDeselect(eventSystem, ref currentSelectedGameObject) || currentSelectedGameObject == null)
            {
                return;
            }
            if (!TryGetSelectedPosition(currentSelectedGameObject, scr, out var position))
            {
                return;
            }
            HandleSelectedChanged(currentSelectedGameObject, position);
        }
        
        private void HandleScreenChanged(BaseScreen scr)
        {
            // The screen is stored the first time it is seen, and ScreenChanged runs only on a
            // real switch.
            if (scr == currentScreen)
            {
                return;
            }
			
            currentScreen = scr;
            ScreenChanged();
        }

        private void ScreenChanged()
        {
            if (!IsValid(Selected))
            {
                return;
            }
            
            // Pushes the remembered node back into the EventSystem, so focus returns to the same
            // item when a screen comes back on top.
            EventSystem.current.SetSelectedGameObject(Selected.Selectable.gameObject);
            if (PlatformMode == NavigationMode.Always)
            {
                UINavigationContainer container = GetContainer(Selected);
                if (container != null)
                {
                    container.Active = true;
                }
            }
        }

        private void HandleTabInput()
        {
            EventSystem eventSystem = EventSystem.current;
            // Only the EventSystem selection is changed here. The next Update picks it up in
            // HandleSelectedChanged and updates history and the frame.
            Node nextTab = GetNextTabItem();
            if (!eventSystem || nextTab == null)
            {
                return;
            }

            ActiveInternal = true;
            eventSystem.SetSelectedGameObject(nextTab.Rect.gameObject);
        }
        
        private void HandleNavigationActivation()
        {
            // Only KeysOnly needs this. It runs on the first navigation key press while inactive,
            // and Always or already active navigation has nothing to switch on.
            if (PlatformMode != NavigationMode.KeysOnly || ActiveInternal)
            {
                return;
            }

            ActiveInternal = true;
            if (IsValid(Selected))
            {
                GetContainer(Selected)?.OnFocus(Selected);
            }
        }

        private void HandleMouseInteractions(EventSystem eventSystem)
        {
            // Either a pointer press or a non-zero mouse wheel counts as mouse use; absent devices
            // read as not pressed and zero scroll.
            bool pressed = Pointer.current?.press.isPressed == true;
            Vector2 scroll = Mouse.current?.scroll.ReadValue() ?? Vector2.zero;
            // Deactivate selections when using mouse
            if (pressed == false && scroll == Vector2.zero)
            {
                return;
            }

            // Mouse use hides keyboard navigation. In KeysOnly, HandleDeselect then stops each
            // Update until a navigation key turns it on again.
            ActiveInternal = false;
            if (eventSystem.currentSelectedGameObject == null)
            {
                return;
            }

            // Current selection was made by mouse event
            UIRect rect = eventSystem.currentSelectedGameObject.GetComponent<UIRect>();
            // The mouse-chosen item becomes Selected, so keyboard navigation resumes from it
            // later.
            Selected = GetNode(rect);
        }

        private GameObject GetSelectedFromEventSystem(EventSystem eventSystem)
        {
            GameObject currentSelectedGameObject = eventSystem.currentSelectedGameObject;

            // Reset selection when nothing is selected and navigation should be active
            if (currentSelectedGameObject == null || !currentSelectedGameObject.activeInHierarchy)
            {
                // The EventSystem selection is replaced by Selected only when that node is valid;
                // otherwise the null or inactive object is passed on to HandleDeselect.
                if (IsValid(Selected))
                {
                    eventSystem.SetSelectedGameObject(Selected.Selectable.gameObject);
                    currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                }
            }
            return currentSelectedGameObject;
        }

        /// <summary>
        /// Returns true when Update must stop. Active navigation with a selection continues. Always
        /// mode re-enables itself and continues with the restored selection, and every other case
        /// stops.
        /// </summary>
        private bool HandleDeselect(EventSystem eventSystem, ref GameObject currentSelectedGameObject)
        {
            // cannot deselect when have active internal, because Deselect settles ActiveInternal inactive
            if (ActiveInternal && currentSelectedGameObject != null)
            {
                return false;
            }

            if (PlatformMode == NavigationMode.Always)
            {
                ReEnable();
                currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Position is taken relative to the screen. Finding it is what turns ActiveInternal on
        /// after Select or Tab; a failure yields UIRect.InactivePosition and false.
        /// </summary>
        private bool TryGetSelectedPosition(GameObject selected, UIRect scr, out Vector2 position)
        {
            var rect = selected.GetComponent<UIRect>();
            if (rect && rect.TryGetPositionInParent(scr, out position))
            {
                ActiveInternal = true;
                return true;
            }
            position = UIRect.InactivePosition;
            return false;
        }
        
        /// <summary>
        /// The frame is refreshed when the selected object changes, when its position moves (for
        /// example while scrolling), or when the target's size no longer matches the container.
        /// </summary>
        private void HandleSelectedChanged(GameObject selected, Vector2 position)
        {
            // Play click sound when changing selection
            if (selectedGameObject != null && selected != selectedGameObject)
            {
                soundsController.PlayClick();
            }
            
            bool changed = selected != selectedGameObject;
            // refresh node on each restoration
            if (changed || position != lastPosition || (currentContainer != null && GetTargetSize(currentContainer) != currentContainer.Size))
            {
                lastPosition                 = position;
                selectedGameObject = selected;

                // Setting Selected pushes the node onto history, which is what lets
                // PreviousSelected below return the node that was focused before.
                Selected = GetNode(selected.GetComponent<UIRect>());
                
                if (selected.TryGetComponent<UIRect>(out var uiRect))
                {
                    // Every enclosing scroll view is asked to show the item, outermost first.
                    var scrollViews = GetComponentsInAncestors<UIScrollView>(selected.transform);
                    foreach (var scrollView in scrollViews)
                    {
                        scrollView.EnsureVisible(uiRect);
                    }
                }

                if (changed)
                {
                    FocusChanged?.Invoke();

                    // Only the entry just before the new last one is defocused. Because
                    // HistoryPush moves a re-selected node to the end, this is whichever node was
                    // most recently selected before it.
                    Node previous = PreviousSelected();
                    if (previous != null)
                    {
                        UINavigationContainer container = GetContainer(previous);
                        if (container != null)
                        {
                            container.OnDefocus(previous);
                        }
                    }

                    if (IsValid(Selected))
                    {
                        UINavigationContainer container = GetContainer(Selected);
                        if (container != null)
                        {
                            container.OnFocus(Selected);
                        }
                    }
                }
                // Runs on every refresh, not only on change, so scrolling or resizing also
                // re-places the frame.
                FocusChange();
            }

            // Hover Support for buttons which can handle hover effects
            if (IsValid(Selected) && Selected.Selectable.TryGetComponent(out SimpleButtonHoverColors buttonColorHover) && ActiveInternal)
            {
                buttonColorHover.HoverChanged(true);
            }
        }
        
        /// <summary>
        /// Recurses up to the root first, then adds the nearest T found from each level while
        /// unwinding, skipping duplicates. The list therefore runs from the outermost to the
        /// innermost component; a transform without a parent yields an empty list.
        /// </summary>
        private static List<T> GetComponentsInAncestors<T>(Transform t) where T : Component
        {
            if (t.parent == null)
            {
                return new List<T>();
            }

            List<T> result = GetComponentsInAncestors<T>(t.parent);                
            var component = t.GetComponentInParent<T>();
            if (component != null && !result.Contains(component))
            {
                result.Add(component);
            }
            
            return result;
        }

        /// <summary>
        /// This hack is periodically causing flickering in the scroll view (first frame or after some frames the scroll content is correct and then wrong).
        /// </summary>
        public void HackScrollView()
        {
            // Scrolls the nearest enclosing scroll view so the selected item plus the over-scroll
            // margins is in view, without animation.
            if (!UseScrollViewHack)
            {
                return;
            }

            UIRect uiRect = Selected.Rect;
            if (uiRect == null)
            {
                return;
            }
            UIScrollView view = uiRect.GetComponentInParent<UIScrollView>();
            if (view != null)
            {
                // Use the parent UIListViewItem if there is one
                var listViewItem = uiRect.GetComponentInParent<UIListViewItem>();
                // Inside a list view the whole row is framed, not just the control within it.
                UIRect rect = listViewItem != null ? listViewItem : uiRect;

                if (rect.TryGetPositionInParent(view.Content, out Vector2 contentPos))
                {
                    var rect0 = new Rect(contentPos + ListLeftUpOverScroll, rect.Size - ListLeftUpOverScroll + ListRightDownOverScroll);
                    view.ScrollTo(rect0, false);   // no animate
                }
            }
        }
        
        private void ReEnable()
        {
            // Prefers the current selection and falls back to Default; go stays null only when
            // neither exists.
            GameObject go = Default != null ? Default.Rect.gameObject : null;
            if (Selected != null && Selected.Rect.gameObject != null)
            {
                go = Selected.Rect.gameObject;
            }

            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(go);
            }
            ActiveInternal     = true;
            // Negative infinity never equals a real position, so the next HandleSelectedChanged
            // always refreshes.
            lastPosition       = Vector2.negativeInfinity;
        }

        /// <summary>
        /// Scrolls the workout screen's main scroll view so the item plus the screen's top and
        /// bottom offsets is visible. With the item at y=400, top 50, bottom 30 and height 100, the
        /// target rect starts at y=350 and is 180 high.
        /// </summary>
        private void HandleWorkoutScreenScroll(BaseWorkoutScreen workoutScreen)
        {
            UIRect uiRect = Selected?.Rect;
            
            UIScrollView scroll = workoutScreen!.GetMainScrollView();
            if (uiRect != null
                && scroll != null
                && uiRect.TryGetPositionInParent(scroll.Content, out var contentPos))
            {
                var viewRect = new Rect(contentPos.x, contentPos.y - workoutScreen.VerticallScrollOffsetTop,
                    uiRect.Width,
                    uiRect.Height + workoutScreen.VerticallScrollOffsetTop + workoutScreen.VerticallScrollOffsetBottom);
                scroll.ScrollTo(viewRect, false);
            }
        }
        
        // update position of the selector
        private void FocusChange()
        {
            // Workout screens get their own scroll handling in addition to the general one below.
            var workoutScreen = GetComponentInParent<BaseWorkoutScreen>();
            if (workoutScreen != null)
            {
                HandleWorkoutScreenScroll(workoutScreen);
            }

            // Every cached container is hidden first, so only the container for the new selection
            // can remain visible.
            containerCache.HideCachedContainers();
            if (selectedGameObject)
            {
                UINavigationContainer container = GetContainer(Selected);
                // Disable when the selection is disabled.
                if (!container)
                {
                    return;
                }
                // Follows ActiveInternal, so a frame appears only while navigation is active.
                container.Active = ActiveInternal;
                container.NeedsLayoutChildren = true;
                
                // Move selection in front of selected item
                Transform root = GetItemRoot(Selected.Rect.transform);
                // The item's ancestor directly under the screen is compared by sibling index with
                // the container. When the item comes later, the container is moved to just after
                // it, so it is placed behind that item among the siblings.
                if (root)
                {
                    int idSelected  = root.GetSiblingIndex();
                    int idContainer = container.transform.GetSiblingIndex();
                    if (idSelected > idContainer)
                    {
                        container.transform.SetSiblingIndex(idSelected + 1);
                    }
                }

                // A container may veto the move by returning false. It is then neither scrolled
                // nor repositioned, but it still becomes the current container.
                if (container.BeforeContainerMove(Selected))
                {
                    ScrollInScrollableView();
                    UpdatePositionAndSize(container);
                }

                currentContainer = container;
            }
            else if (currentContainer)
            {
                currentContainer.Active = false;
            }
        }

        private void ScrollInScrollableView()
        {
            // List views are tried first; when the item belongs to one, the plain scroll view
            // fallback is skipped.
            if (Selected.Rect == null)
            {
                return;
            }
            // try finding the ScrollRect (maybe indirect)
            if (TryUpdateListView())
            {
                return;
            }

            TryUpdateScrollView();
        }

        /// <summary>
        /// Returns true whenever the item belongs to a list view, whether it was already among the
        /// visible items or was scrolled to through its path.
        /// </summary>
        private bool TryUpdateListView()
        {
            // test for UIListViewItem
            if (Selected.Rect is not UIListViewItem item)
            {
                return false;
            }

            var listView = Selected.Rect.GetComponentInParent<UIListView>();
            if (listView == null)
            {
                return false;
            }

            if (listView.VisibleItems.ContainsValue(item))
            {
                return true;
            }

            // A null path is turned into ListViewPath.MinValue, which skips scrolling but still
            // reports the item as handled.
            ListViewPath path = listView.GetPath(item) ?? ListViewPath.MinValue;
            if (path != ListViewPath.MinValue)
            {
                listView.ScrollToPath(path, 0.5f, false);
            }

            return true;
        }

        /// <summary>
        /// Scrolls the nearest scroll view to the item's exact rect, without margins or animation,
        /// and only when the item is not active in the hierarchy.
        /// </summary>
        private void TryUpdateScrollView()
        {
            UIScrollView scrollView = Selected.Rect.GetComponentInParent<UIScrollView>();
            if (scrollView != null)
            {
                if (Selected.Rect.ActiveInHierarchy)//don’t do anything if the item is already visible
                {
                    return;
                }
                if (Selected.Rect.TryGetPositionInParent(scrollView.Content, out Vector2 contentPos))
                {
                    scrollView.ScrollTo(new Rect(contentPos, Selected.Rect.Size), false);
                }
            }
        }

        /// <summary>
        /// Size of the container's target rect, or a zero vector when the container has no target.
        /// </summary>
        private static Vector2 GetTargetSize(UINavigationContainer container)
        {
            var    go   = container.TargetUIItem();
            if (go == null)
            {
                return default;
            }
            Rect   rect = go.RectTransform.rect;
            return new Vector2(rect.width, rect.height);
        }

        /// <summary>
        /// The move is animated only when animation is enabled both here and on the container, a
        /// current container exists, the jump is shorter than MaxAnimatedDistance, and no animation
        /// is already running. Otherwise running animations are stopped and the values are set at
        /// once. Borders and child layout are refreshed in both cases.
        /// </summary>
        private void UpdatePositionAndSize(UINavigationContainer container)
        {
            if (container == null)
            {
                return;
            }

            UIRect item       = container.TargetUIItem();
            BaseScreen screen = GetScreen();
            Vector2    size   = GetTargetSize(container);
            Vector2    targetPosition = container.GetTargetUIPosition(screen);

            var scale = item.GetScaleInParent(screen);
            
            if (AnimateTransition
                && container.Animate
                && currentContainer
                && Vector2.Distance(targetPosition, container.Position) < MaxAnimatedDistance
                && !container.IsAnimating)
            {
                // Set intermediate animation values
                if (currentContainer && currentContainer != container)
                {
                    // Switching containers starts the new one at the old one's position, size and
                    // scale, so the frame appears to glide from the previous item.
                    container.Position = currentContainer.Position;
                    container.Size     = currentContainer.Size;
                    container.Scale    = currentContainer.Scale;
                }

                // Animate
                container.SetPositionAnimated(targetPosition, AnimationDuration);
                container.SetSizeAnimated(size, AnimationDuration);
                container.SetScaleAnimated(scale, AnimationDuration);
            }
            else
            {
                container.StopAllAnimations();
                container.Position =  targetPosition;
                container.Size     =  size;
                container.Scale    =  scale;
            }
            container.SetBordersWithRadius();
            container.NeedsLayoutChildren = true;
            container.LayoutChildrenIfNeeded();

            if (PositionZ != 0)
            {
                Transform containerTransform = container.transform;
                Vector3  pos           = containerTransform.localPosition;
                pos.z = PositionZ;
                containerTransform.localPosition = pos;
            }
        }
        
        // Get the ancestor which is a direct child of the screen
        private static Transform GetItemRoot(Transform item)
        {
            // Walks up until the parent has a BaseScreen, allowing ten steps. A target eleven
            // levels below the screen's direct child returns null with a warning; a transform
            // without a parent is returned as it is.
            var result = item;
            if (result == null)
            {
                return null;
            }

            if (result.parent == null)
            {
                return result;
            }

            int nTries = 10;
            while (!result.parent.GetComponent<BaseScreen>())
            {
                result = result.parent;

                if (nTries-- <= 0 || !result)
                {
                    Log.Warn("navigation: no root item found");
                    return null;
                }
            }

            return result;
        }

        protected override void OnEnable()
        {
            // Only Always mode shows the frame again on enable; KeysOnly waits for a navigation
            // key.
            base.OnEnable();
            if (IsValid(Selected))
            {
                UINavigationContainer container = GetContainer(Selected);
                if (container && PlatformMode == NavigationMode.Always)
                {
                    container.Active = true;
                    currentContainer = container;
                    RefreshSelectionContainer();
                }
            }

            InputController inputController = InputController.Instance;
            // These subscriptions are paired with the removals in OnDisable, so each enabled
            // instance handles every event once.
            inputController.NavigationTrigger += HandleNavigationActivation;
            inputController.Tab += HandleTabInput;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (IsValid(Selected))
            {
                UINavigationContainer container = GetContainer(Selected);
                if (container)
                {
                    // Only the selected node's container is hidden. The selection itself is kept,
                    // so OnEnable can restore it.
                    container.Active = false;
                }
            }

            InputController inputController = InputController.Instance;
            inputController.NavigationTrigger -= HandleNavigationActivation;
            inputController.Tab -= HandleTabInput;
        }

        /// <summary>
        /// Selection history with the most recent entry last. HistoryPush keeps the entries unique,
        /// and Deselect empties it.
        /// </summary>
        private readonly List<Node> history = new List<Node>();

        private void HistoryPush(Node node)
        {
            history.Remove(node);
            history.Add(node);
        }

        /// <summary>
        /// Reading Selected permanently removes trailing entries that are destroyed, inactive or no
        /// longer in Map, then returns the first good one or Default.
        /// </summary>
        private Node HistoryLast()
        {
            while (history.Any())
            {
                Node lastNode = history.Last();
                if (IsValid(lastNode)
                   && lastNode.Rect.gameObject.activeInHierarchy
                   && Map.Contains(lastNode.Rect))
                {
                    return lastNode;
                }

                if (history.Count == 0)
                {
                    break;
                }

                history.RemoveAt(history.Count - 1);
            }
            return Default;
        }

        private Node PreviousSelected()
        {
            // There is no previous node when history holds only the current one or nothing.
            if (history.Count <= 1)
            {
                return null;
            }
            return history[^2];
        }

        private BaseScreen screen;

        /// <summary>
        /// The first lookup, which includes inactive parents, is cached and never refreshed, even
        /// if the hierarchy changes later.
        /// </summary>
        public BaseScreen GetScreen() => screen ??= gameObject.GetComponentInParent<BaseScreen>(true);

        /// <summary>
        /// Treats null and destroyed nodes alike, so callers need only this one check.
        /// </summary>
        private bool IsValid(Node node) => node != null && !node.IsDestroyed();
    }
}
