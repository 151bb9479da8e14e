/*
 * Offers a fluent way to fill a UitkNavigation. Navigation wraps an element in a
 * NavigationSetupHelper that registers it, and each direction method stores a NavInstruction in
 * the matching slot. OneOf merges targets into one NavTarget so that Resolve chooses among them by
 * position. AutoNestedNavigation applies this to every focusable descendant and prepends the
 * container, so movement stays inside it until nothing lies that way.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using static Sydenor.UI.UIToolkit.Common.UitkNavigation;

namespace Sydenor.UI.UIToolkit.Common
{
    /// <summary>
    /// Fluent setup of UitkNavigation: element.Navigation(navigation).Up(a, b).Down(c) registers
    /// the element and its instruction for each direction.
    /// </summary>
    public static class UitkNavigationExtensions
    {
        public class NavigationSetupHelper
        {
            private readonly UitkNavigation navigation;
            private readonly VisualElement element;

            public NavigationSetupHelper(UitkNavigation navigation, VisualElement element)
            {
                this.navigation = navigation;
                this.element = element;
                // Registration happens here, so an element set up with no directions is still a
                // candidate for others. A null navigation makes every call a no-op.
                navigation?.Register(element);
            }

            /// <summary>
            /// Each NavTarget argument is one fallback step, tried in the order given; to let
            /// position decide among several, wrap them in OneOf.
            /// </summary>
            public NavigationSetupHelper Up(params NavTarget[] targets) => Set(Direction.Up, new NavInstruction(targets));
            public NavigationSetupHelper Down(params NavTarget[] targets) => Set(Direction.Down, new NavInstruction(targets));
            public NavigationSetupHelper Left(params NavTarget[] targets) => Set(Direction.Left, new NavInstruction(targets));
            public NavigationSetupHelper Right(params NavTarget[] targets) => Set(Direction.Right, new NavInstruction(targets));

            public NavigationSetupHelper Up(NavInstruction instruction) => Set(Direction.Up, instruction);
            public NavigationSetupHelper Down(NavInstruction instruction) => Set(Direction.Down, instruction);
            public NavigationSetupHelper Left(NavInstruction instruction) => Set(Direction.Left, instruction);
            public NavigationSetupHelper Right(NavInstruction instruction) => Set(Direction.Right, instruction);

            private NavigationSetupHelper Set(Direction direction, NavInstruction instruction)
            {
                navigation?.SetInstruction(element, direction, instruction);
                return this;
            }
        }

        public static NavigationSetupHelper Navigation(this VisualElement element, UitkNavigation navigation) =>
            new NavigationSetupHelper(navigation, element);

        /// <summary>
        /// Flattens all given targets into one. Default NavTargets, whose Targets is null, add
        /// nothing.
        /// </summary>
        public static NavTarget OneOf(params NavTarget[] targets) => new NavTarget(targets.SelectMany(x => x.Targets ?? new List<VisualElement>()));

        public static NavTarget OneOf(this IEnumerable<VisualElement> elements) => new NavTarget(elements);

        /// <summary>
        /// Every focusable descendant moves within the element first and to the given target
        /// when nothing lies further in that direction.
        /// </summary>
        public static void AutoNestedNavigation(this VisualElement element, UitkNavigation navigation,
            NavTarget up = default, NavTarget down = default, NavTarget left = default, NavTarget right = default) =>
            element.AutoNestedNavigation(navigation, new NavInstruction(up), new NavInstruction(down),
                new NavInstruction(left), new NavInstruction(right));

        /// <summary>
        /// The NavTarget overload wraps each target in a one-target instruction. A default target
        /// is empty and Resolve skips it, so that direction moves only within the element.
        /// </summary>
        public static void AutoNestedNavigation(this VisualElement element, UitkNavigation navigation,
            NavInstruction up = default, NavInstruction down = default, NavInstruction left = default, NavInstruction right = default)
        {
            foreach (var child in element.Query().Where(x => x.focusable).ToList())
            {
                // With the element prepended, Resolve sees a target that contains the current
                // child and accepts only a descendant in the pressed direction. When there is none
                // it returns null and the given fallback is tried.
                child.Navigation(navigation)
                    .Left(left.Prepend(element))
                    .Right(right.Prepend(element))
                    .Up(up.Prepend(element))
                    .Down(down.Prepend(element));
            }
        }
    }
}
