/*
 * Moves a focus highlight between registered elements in response to directional input. Setup
 * fills instructions with one four-slot array per element, indexed by Direction. Move reads the
 * focused element's slot and passes each NavTarget to Resolve, which either jumps straight to a
 * single registered element or gathers candidates with Candidates and picks one by geometry in
 * Nearest. IsUsable filters every step, so detached, disabled or hidden elements are never
 * focused. The static ActiveNavigation decides which instance holds the InputController handlers
 * and has its highlight active. SetUp must place the highlight in the tree before it can show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common
{
    /// <summary>
    /// Directed controller and keyboard navigation ("DNG") for a UI Toolkit screen, dialog or
    /// dropdown. Each registered element holds one instruction per direction: an ordered list of
    /// targets, tried until one resolves to a shown element. Only the ActiveNavigation receives
    /// input.
    /// </summary>
    public class UitkNavigation
    {
        public enum Direction
        {
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// One element, or several of which the best placed is taken (OneOf). A container
        /// resolves to the nearest registered element inside it.
        /// </summary>
        public readonly struct NavTarget
        {
            public NavTarget(IEnumerable<VisualElement> targets)
            {
                // Null entries are dropped and a null sequence gives an empty list, so a
                // constructed value never has null Targets. Only default(NavTarget) has null
                // Targets, which IsEmpty and Target allow for.
                Targets = targets?.Where(x => x != null).ToList() ?? new List<VisualElement>();
            }

            /// <summary>
            /// The cast sends the array to the IEnumerable constructor rather than back to this
            /// params overload.
            /// </summary>
            public NavTarget(params VisualElement[] targets) : this((IEnumerable<VisualElement>)targets)
            {
            }

            public List<VisualElement> Targets { get; }

            public VisualElement Target => Targets?.FirstOrDefault();

            public bool IsEmpty => Targets == null || Targets.Count == 0;

            public static implicit operator NavTarget(VisualElement element) => new NavTarget(new[] { element });

            public static implicit operator NavTarget(List<VisualElement> elements) => new NavTarget(elements);
        }

        /// <summary>
        /// Targets in order of preference; the first that resolves wins.
        /// </summary>
        public readonly struct NavInstruction
        {
            private readonly NavTarget[] targets;

            public NavInstruction(params NavTarget[] targets)
            {
                this.targets = targets ?? Array.Empty<NavTarget>();
            }

            /// <summary>
            /// Unset slots in the instruction arrays hold a default NavInstruction. Its null array
            /// reads as empty, so moving in that direction does nothing.
            /// </summary>
            public IReadOnlyList<NavTarget> Targets => targets ?? Array.Empty<NavTarget>();

            /// <summary>
            /// The prepended targets are tried before the existing ones; AutoNestedNavigation
            /// relies on this to try the container first.
            /// </summary>
            public NavInstruction Prepend(params NavTarget[] prepended) => new NavInstruction(prepended.Concat(Targets).ToArray());

            public static implicit operator NavInstruction(NavTarget target) => new NavInstruction(target);

            public static implicit operator NavInstruction(VisualElement element) => new NavInstruction(element);
        }

        private static UitkNavigation activeNavigation;

        private readonly Dictionary<VisualElement, NavInstruction[]> instructions = new Dictionary<VisualElement, NavInstruction[]>();
        private VisualElement root;

        public UitkNavigation(VisualElement root)
        {
            this.root = root;
            Highlight = new NavigationHighlightRect();
        }

        /// <summary>
        /// The navigation that input goes to; setting it moves the input handlers and the
        /// highlight from the previous one.
        /// </summary>
        public static UitkNavigation ActiveNavigation
        {
            get => activeNavigation;
            set
            {
                if (activeNavigation == value)
                {
                    return;
                }
                // The old instance is deactivated before the field changes, so its handlers are
                // removed before the new one subscribes and the two never receive input together.
                activeNavigation?.Deactivate();
                activeNavigation = value;
                activeNavigation?.Activate();
            }
        }

        public static SoundsController SoundsController { get; set; }

        public event Action OnCancelPressed;

        public NavigationHighlightRect Highlight { get; }

        public NavTarget Default { get; set; }

        /// <summary>
        /// Space kept above (x) and below (y) a focused element when a scroll view scrolls to it.
        /// </summary>
        public Vector2 VerticalAutoscrollMargins { get; set; } = new Vector2(50, 50);

        public VisualElement Focused => Highlight.Target;

        public bool IsRegistered(VisualElement element) => element != null && instructions.ContainsKey(element);

        internal void Register(VisualElement element)
        {
            if (element != null && !instructions.ContainsKey(element))
            {
                // One slot per Direction value: Up 0, Down 1, Left 2, Right 3. Registering an
                // element again keeps its existing instructions.
                instructions[element] = new NavInstruction[4];
            }
        }

        internal void SetInstruction(VisualElement element, Direction direction, NavInstruction instruction)
        {
            // Setting an instruction also registers the element, which makes it a candidate for
            // other elements' moves.
            Register(element);
            if (element != null)
            {
                instructions[element][(int)direction] = instruction;
            }
        }

        /// <summary>
        /// Changes only the root used by later SetUp calls; the highlight stays where it is until
        /// SetUp runs again.
        /// </summary>
        public void UpdateScreenRoot(VisualElement screenRoot) => root = screenRoot;

        /// <summary>
        /// Forgets every registered element and the default; the focused element is kept so that
        /// RefreshOrFocusDefault can return to it after a rescan.
        /// </summary>
        public void Clear()
        {
            instructions.Clear();
            Default = default;
        }

        /// <summary>
        /// Puts the highlight into the given element, or into the root when null.
        /// </summary>
        public void SetUp(VisualElement highlightParent = null)
        {
            var parent = highlightParent ?? root;
            if (parent != null && Highlight.parent != parent)
            {
                Highlight.RemoveFromHierarchy();
                parent.Add(Highlight);
            }
            // Runs even when the parent is unchanged. It moves the highlight to the end of the
            // parent's children so it draws over elements added since.
            Highlight.BringToFront();
        }

        public void TearDown()
        {
            if (ActiveNavigation == this)
            {
                ActiveNavigation = null;
            }
            Highlight.RemoveFromHierarchy();
            instructions.Clear();
        }

        public void Hide() => Highlight.Visible = false;

        public void RefreshOrFocusDefault()
        {
            // Refocuses the same element without forcing the highlight visible, which re-applies
            // placement and scrolling after the screen changed.
            if (IsUsable(Focused) && IsRegistered(Focused))
            {
                Focus(Focused, false);
            }
            else
            {
                FocusDefault();
            }
        }

        public void FocusDefault()
        {
            // For each default target, a registered usable element is taken as is. Otherwise, with
            // no current element, Nearest takes the first usable registered element inside it. The
            // first default that yields an element wins.
            var target = Default.IsEmpty
                ? null
                : Default.Targets.Select(x => IsRegistered(x) && IsUsable(x) ? x : Nearest(Candidates(x, null), null, null)).FirstOrDefault(x => x != null);
            // Falls back to any usable registered element, in the dictionary's enumeration order.
            // If there is none, focus is cleared.
            target ??= instructions.Keys.FirstOrDefault(IsUsable);
            Focus(target, false);
        }

        /// <summary>
        /// Moves the focus; with showHighlight the highlight is also made visible.
        /// </summary>
        public void Focus(VisualElement target, bool showHighlight = true)
        {
            if (target == null)
            {
                // A null target clears the highlight's target, which hides the frame.
                Highlight.SetTarget(null);
                return;
            }
            if (showHighlight)
            {
                // Visible is set before the target, so the single Refresh from SetTarget already
                // reports the frame as highlighted.
                Highlight.Visible = true;
            }
            Highlight.SetTarget(target);
            // UI Toolkit focus is given only while the highlight is visible and the element can
            // take focus. Pointer movement hides the highlight, so after it this call only records
            // the target.
            if (Highlight.Visible && target.focusable)
            {
                target.Focus();
            }
            ScrollIntoView(target);
        }

        /// <summary>
        /// Follows the focused element's instruction for the direction; nothing happens when no
        /// target in it resolves.
        /// </summary>
        public bool Move(Direction direction)
        {
            var current = Focused;
            // A focused element that has vanished or was never registered resets to the default.
            // This path returns false even if it refocused something.
            if (!IsUsable(current) || !instructions.TryGetValue(current, out var set))
            {
                FocusDefault();
                return false;
            }
            foreach (var navTarget in set[(int)direction].Targets)
            {
                var next = Resolve(navTarget, current, direction);
                if (next != null)
                {
                    Focus(next);
                    SoundsController?.PlayClick();
                    return true;
                }
            }
            return false;
        }

        public void Submit()
        {
            var current = Focused;
            if (!IsUsable(current))
            {
                return;
            }
            using (var evt = NavigationSubmitEvent.GetPooled())
            {
                evt.target = current;
                current.SendEvent(evt);
            }
        }

        public void Cancel() => OnCancelPressed?.Invoke();

        private VisualElement Resolve(NavTarget navTarget, VisualElement current, Direction direction)
        {
            if (navTarget.IsEmpty)
            {
                return null;
            }
            // A single registered element is an explicit jump and needs no geometry.
            if (navTarget.Targets.Count == 1)
            {
                var single = navTarget.Targets[0];
                // A single element that is the current one, unregistered or unusable falls through
                // here and is then treated as a container.
                if (single != current && IsRegistered(single) && IsUsable(single))
                {
                    return single;
                }
            }
            // Distinct stops an element listed under several targets, as OneOf can produce, from
            // being scored twice.
            var candidates = navTarget.Targets.SelectMany(x => Candidates(x, current)).Distinct().ToList();
            // Inside the container of the current element only what lies in the direction counts;
            // another container is entered at its nearest element.
            var containsCurrent = navTarget.Targets.Any(x => x != null && current != null && x.Contains(current));
            // Example: moving Right with the target [panel]. If the panel holds the current
            // element, only candidates to the right count, and null lets the next target be tried.
            // If it does not, the panel is entered at its nearest candidate in any direction when
            // none lies to the right.
            return Nearest(candidates, current, direction) ?? (containsCurrent ? null : Nearest(candidates, current, null));
        }

        private IEnumerable<VisualElement> Candidates(VisualElement container, VisualElement current)
        {
            if (container == null || !IsUsable(container))
            {
                return Enumerable.Empty<VisualElement>();
            }
            if (IsRegistered(container))
            {
                // A registered element is its own only candidate, unless it is the current one.
                return container == current ? Enumerable.Empty<VisualElement>() : new[] { container };
            }
            // An unregistered container offers every usable registered descendant except the
            // current element.
            return instructions.Keys.Where(x => x != current && container.Contains(x) && IsUsable(x));
        }

        private static VisualElement Nearest(IEnumerable<VisualElement> candidates, VisualElement current, Direction? direction)
        {
            if (current == null)
            {
                // With no current element there is no geometry to compare, so the first candidate
                // wins.
                return candidates.FirstOrDefault();
            }
            var from = current.worldBound.center;
            VisualElement best = null;
            var bestScore = float.MaxValue;
            foreach (var candidate in candidates)
            {
                var delta = candidate.worldBound.center - from;
                float along, across;
                switch (direction)
                {
                    case Direction.Up: along = -delta.y; across = delta.x; break;
                    case Direction.Down: along = delta.y; across = delta.x; break;
                    case Direction.Left: along = -delta.x; across = delta.y; break;
                    case Direction.Right: along = delta.x; across = delta.y; break;
                    default: along = delta.magnitude; across = 0; break;
                }
                // Candidates behind or level with the current element are skipped. With no
                // direction, every candidate counts and the score is plain distance.
                if (direction != null && along <= 0)
                {
                    continue;
                }
                // Straying sideways costs more than distance along the direction.
                var score = along + 2 * Mathf.Abs(across);
                // Example: moving Right, a candidate 100 px right and 30 px down scores 100 + 60 =
                // 160. It beats one 200 px straight to the right, which scores 200.
                if (score < bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        private static bool IsUsable(VisualElement element)
        {
            // Below, only each element's inline style is read, which is where code such as
            // VerticalListView hides elements. Every ancestor up to the root must be displayed.
            if (element?.panel == null || !element.enabledInHierarchy)
            {
                return false;
            }
            for (var e = element; e != null; e = e.parent)
            {
                if (e.style.display.value == DisplayStyle.None)
                {
                    return false;
                }
            }
            return true;
        }

        private void ScrollIntoView(VisualElement target)
        {
            // Only the nearest enclosing ScrollView is scrolled; outer ones are left as they are.
            for (var e = target.parent; e != null; e = e.parent)
            {
                if (e is UnityEngine.UIElements.ScrollView scrollView)
                {
                    scrollView.ScrollToWithMargin(target, VerticalAutoscrollMargins, Vector2.zero);
                    return;
                }
            }
        }

        private void Activate()
        {
            // If there is no InputController instance at activation, no handlers are attached, but
            // the highlight still becomes active.
            var input = InputController.Instance;
            if (input != null)
            {
                input.Up += OnUp;
                input.Down += OnDown;
                input.Left += OnLeft;
                input.Right += OnRight;
                input.Submit += Submit;
                input.Cancel += Cancel;
                // Pointer movement hides the highlight, and the next direction press is then
                // handled by MoveOrShow.
                input.PointMove += Hide;
            }
            Highlight.Active = true;
        }

        private void Deactivate()
        {
            var input = InputController.Instance;
            if (input != null)
            {
                input.Up -= OnUp;
                input.Down -= OnDown;
                input.Left -= OnLeft;
                input.Right -= OnRight;
                input.Submit -= Submit;
                input.Cancel -= Cancel;
                input.PointMove -= Hide;
            }
            Highlight.Active = false;
        }

        private void OnUp() => MoveOrShow(Direction.Up);
        private void OnDown() => MoveOrShow(Direction.Down);
        private void OnLeft() => MoveOrShow(Direction.Left);
        private void OnRight() => MoveOrShow(Direction.Right);

        /// <summary>
        /// The first key press after pointer use only brings the highlight back.
        /// </summary>
        private void MoveOrShow(Direction direction)
        {
            // Example: after the pointer moves, pressing Down refocuses the same element with the
            // highlight shown and does not move. The next Down press moves.
            if (!Highlight.Visible && IsUsable(Focused))
            {
                Focus(Focused);
                return;
            }
            Move(direction);
        }
    }
}
