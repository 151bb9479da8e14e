/*
 * Wraps one Unity Selectable as a navigation node and writes its per-direction rules into a
 * DirectedNavigationExt component on the same object, reusing one that is already there or adding
 * it. The constructor fixes the node's identity, colour and a tab index taken from a process-wide
 * counter, then seeds all four directions from a preset. The fluent Up/Down/Left/Right overloads
 * each overwrite one direction afterwards and return the node, so calls chain. NavBox gathers the
 * nodes, rects and node lists on a view's edges, falling back field by field to an enclosing box,
 * so neighbouring views can be linked with those overloads.
 */
using System.Collections.Generic;
using System.Linq;
using IEVO.UI.uGUIDirectedNavigation;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// One control in a UINavigation flow. Each direction leads to another node, to the nearest
    /// control inside a rect or a list, or is found automatically; the directed navigation
    /// component on the control does the moving.
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Navigation types a node starts with, per direction.
        /// </summary>
        public class ModePreset
        {
            public ModePreset(DirectedNavigationType.Value up, DirectedNavigationType.Value down,
                DirectedNavigationType.Value left, DirectedNavigationType.Value right)
            {
                Up = up;
                Down = down;
                Left = left;
                Right = right;
            }

            public DirectedNavigationType.Value Up { get; }
            public DirectedNavigationType.Value Down { get; }
            public DirectedNavigationType.Value Left { get; }
            public DirectedNavigationType.Value Right { get; }
        }

        /// <summary>
        /// The nodes and areas that border a view on each side, handed to its neighbours so that
        /// they can link into it. Whatever is not given is taken from topNodes, the box it
        /// extends.
        /// </summary>
        public class NavBox
        {
            /// <summary>
            /// Every edge is empty: all nodes, rects and lists stay null.
            /// </summary>
            public NavBox()
            {
            }

            /// <summary>
            /// A single node borders the view on every side.
            /// </summary>
            public NavBox(Node node) : this(node, node, node, node)
            {
            }

            /// <summary>
            /// The node fills all four sides, while rects and lists come from topNodes; a null node
            /// also lets every side fall back to topNodes.
            /// </summary>
            public NavBox(Node node, NavBox topNodes) : this(node, node, node, node, null, null, null, null, topNodes)
            {
            }

            /// <summary>
            /// Only edge rects are given; with no enclosing box the node and list sides stay null.
            /// </summary>
            public NavBox(RectTransform edgeRectTop, RectTransform edgeRectRight, RectTransform edgeRectBottom, RectTransform edgeRectLeft)
                : this(null, null, null, null, edgeRectTop, edgeRectRight, edgeRectBottom, edgeRectLeft)
            {
            }

            /// <summary>
            /// Each field falls back to topNodes on its own, so a box can override one side and
            /// inherit the rest. Nodes and lists fall back only when the argument is null, so an
            /// empty list still overrides. Rects use Unity's object truth test, so a destroyed
            /// RectTransform falls back as well. Example: new NavBox(bottom: b, topNodes: outer)
            /// has Bottom b and every other field from outer.
            /// </summary>
            public NavBox(Node top = null, Node right = null, Node bottom = null, Node left = null,
                RectTransform edgeRectTop = null, RectTransform edgeRectRight = null, RectTransform edgeRectBottom = null,
                RectTransform edgeRectLeft = null, NavBox topNodes = null, List<Node> topNextNodes = null,
                List<Node> rightNodes = null, List<Node> bottomNodes = null, List<Node> leftNodes = null)
            {
                Top = top ?? topNodes?.Top;
                Right = right ?? topNodes?.Right;
                Bottom = bottom ?? topNodes?.Bottom;
                Left = left ?? topNodes?.Left;
                TopRect = edgeRectTop ? edgeRectTop : topNodes?.TopRect;
                RightRect = edgeRectRight ? edgeRectRight : topNodes?.RightRect;
                BottomRect = edgeRectBottom ? edgeRectBottom : topNodes?.BottomRect;
                LeftRect = edgeRectLeft ? edgeRectLeft : topNodes?.LeftRect;
                TopList = topNextNodes ?? topNodes?.TopList;
                RightList = rightNodes ?? topNodes?.RightList;
                BottomList = bottomNodes ?? topNodes?.BottomList;
                LeftList = leftNodes ?? topNodes?.LeftList;
            }

            public Node Top { get; }
            public Node Right { get; }
            public Node Bottom { get; }
            public Node Left { get; }

            public RectTransform TopRect { get; }
            public RectTransform RightRect { get; }
            public RectTransform BottomRect { get; }
            public RectTransform LeftRect { get; }

            public List<Node> TopList { get; }
            public List<Node> RightList { get; }
            public List<Node> BottomList { get; }
            public List<Node> LeftList { get; }
        }

        private enum Side
        {
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Default preset when the constructor gets none: every direction starts Automatic.
        /// </summary>
        public static readonly ModePreset ModePresetAuto = new ModePreset(DirectedNavigationType.Value.Automatic,
            DirectedNavigationType.Value.Automatic, DirectedNavigationType.Value.Automatic, DirectedNavigationType.Value.Automatic);

        /// <summary>
        /// Leaves every direction to the control's own (Unity) navigation.
        /// </summary>
        public static readonly ModePreset ModePresetLegacy = new ModePreset(DirectedNavigationType.Value.Manual,
            DirectedNavigationType.Value.Manual, DirectedNavigationType.Value.Manual, DirectedNavigationType.Value.Manual);

        /// <summary>
        /// Shared by every Node in the process, across all UINavigation instances, and never reset
        /// here, so indexes keep rising from one screen to the next.
        /// </summary>
        private static int nextIndex;

        private readonly UINavigation navigation;
        private readonly DirectedNavigationExt directedNavigation;

        public Node(UINavigation navigation, Selectable selectable, string type = null, bool tabNavigation = true,
            Color? baseColor = null, ModePreset modePreset = null)
        {
            this.navigation = navigation;
            Selectable = selectable;
            // Rect is read once here; if the control has no UIRect, IsDestroyed reports the node
            // as destroyed from the start.
            Rect = selectable.GetComponent<UIRect>();
            Type = type;
            TabNavigation = tabNavigation;
            BaseColor = baseColor ?? UINavigation.DefaultBaseColor;
            // Post-increment: the first node gets 0, the next 1, and so on.
            Index = nextIndex++;

            // Two nodes built on the same control share this component, so the later node's preset
            // and direction calls overwrite the earlier node's.
            directedNavigation = selectable.GetComponent<DirectedNavigationExt>() ?? selectable.gameObject.AddComponent<DirectedNavigationExt>();
            // Uses the Unity truth test, so a missing or destroyed navigation leaves Screen null.
            directedNavigation.Screen = navigation ? navigation.transform : null;
            var preset = modePreset ?? ModePresetAuto;
            // Reference comparison: only the ModePresetLegacy instance itself sets Legacy; a new
            // preset with four Manual values leaves it false.
            Legacy = preset == ModePresetLegacy;
            // Only the Type of each direction is written; targets, rects and lists already stored
            // on a reused component stay as they were.
            Config(Side.Up).Type = preset.Up;
            Config(Side.Down).Type = preset.Down;
            Config(Side.Left).Type = preset.Left;
            Config(Side.Right).Type = preset.Right;
        }

        public Selectable Selectable { get; }

        public UIRect Rect { get; }

        /// <summary>
        /// Highlight container type; null takes it from the control's class.
        /// </summary>
        public string Type { get; }

        public bool TabNavigation { get; }

        public Color BaseColor { get; }

        /// <summary>
        /// Creation order, which is also the tab order.
        /// </summary>
        public int Index { get; }

        public bool Enable
        {
            // False once the component has been destroyed; the setter then does nothing.
            get => directedNavigation && directedNavigation.enabled;
            set
            {
                if (directedNavigation)
                {
                    directedNavigation.enabled = value;
                }
            }
        }

        public DirectedNavigationExt DirectedNavigation => directedNavigation;

        public bool Legacy { get; }

        /// <summary>
        /// Unity's overloaded null check makes this true once either the control or its UIRect is
        /// destroyed, not only when they are null.
        /// </summary>
        public bool IsDestroyed() => !Selectable || !Rect;

        /// <summary>
        /// Lets callers write if (node) and treat null and destroyed nodes alike; the explicit and
        /// list setters rely on it.
        /// </summary>
        public static implicit operator bool(Node node) => node != null && !node.IsDestroyed();

        /// <summary>
        /// Each overload hands its side to a private Set and returns this, e.g.
        /// node.Up(a).Down().Left(list).
        /// </summary>
        public Node Up() => Set(Side.Up, DirectedNavigationType.Value.Automatic);
        public Node Down() => Set(Side.Down, DirectedNavigationType.Value.Automatic);
        public Node Left() => Set(Side.Left, DirectedNavigationType.Value.Automatic);
        public Node Right() => Set(Side.Right, DirectedNavigationType.Value.Automatic);

        public Node Up(DirectedNavigationType.Value type) => Set(Side.Up, type);
        public Node Down(DirectedNavigationType.Value type) => Set(Side.Down, type);
        public Node Left(DirectedNavigationType.Value type) => Set(Side.Left, type);
        public Node Right(DirectedNavigationType.Value type) => Set(Side.Right, type);

        /// <summary>
        /// An explicit neighbour; null closes the direction.
        /// </summary>
        public Node Up(Node target) => Set(Side.Up, target);
        public Node Down(Node target) => Set(Side.Down, target);
        public Node Left(Node target) => Set(Side.Left, target);
        public Node Right(Node target) => Set(Side.Right, target);

        /// <summary>
        /// The nearest control inside the rect; a null rect means anywhere on the screen.
        /// </summary>
        public Node Up(RectTransform rect, float weight = 0.5f, bool a = false, bool b = false) => Set(Side.Up, rect);
        public Node Down(RectTransform rect, float weight = 0.5f, bool a = false, bool b = false) => Set(Side.Down, rect);
        public Node Left(RectTransform rect, float weight = 0.5f, bool a = false, bool b = false) => Set(Side.Left, rect);
        public Node Right(RectTransform rect, float weight = 0.5f, bool a = false, bool b = false) => Set(Side.Right, rect);

        /// <summary>
        /// The nearest of the given nodes.
        /// </summary>
        public Node Up(List<Node> nodes, bool includeSelf = true) => Set(Side.Up, nodes, includeSelf);
        public Node Down(List<Node> nodes, bool includeSelf = true) => Set(Side.Down, nodes, includeSelf);
        public Node Left(List<Node> nodes, bool includeSelf = true) => Set(Side.Left, nodes, includeSelf);
        public Node Right(List<Node> nodes, bool includeSelf = true) => Set(Side.Right, nodes, includeSelf);

        /// <summary>
        /// Maps a side to the matching config on the component; any value not matched earlier goes
        /// to ConfigRight, which with four sides can only be Right.
        /// </summary>
        private DirectedNavigationExt.Config Config(Side side) => side switch
        {
            Side.Up => directedNavigation.ConfigUp,
            Side.Down => directedNavigation.ConfigDown,
            Side.Left => directedNavigation.ConfigLeft,
            _ => directedNavigation.ConfigRight
        };

        private Node Set(Side side, DirectedNavigationType.Value type)
        {
            // Changes the mode only; any target, rect or list the config holds from earlier calls
            // stays stored.
            Config(side).Type = type;
            return this;
        }

        private Node Set(Side side, Node target)
        {
            var config = Config(side);
            config.Type = DirectedNavigationType.Value.Explicit;
            // A destroyed target counts as null here.
            config.Explicit.Selectable = target ? target.Selectable : null;
            return this;
        }

        private Node Set(Side side, RectTransform rect)
        {
            var config = Config(side);
            config.Type = DirectedNavigationType.Value.RectTransform;
            // The rect is stored as given, so a null rect is kept.
            config.RectTransform.RectTransform = rect;
            return this;
        }

        private Node Set(Side side, List<Node> nodes, bool includeSelf)
        {
            var config = Config(side);
            config.Type = DirectedNavigationType.Value.SelectableList;
            // Takes a snapshot: null and destroyed nodes are dropped, this node is removed when
            // includeSelf is false, and the rest are stored as their Selectables, so later edits
            // to the list change nothing. A null list gives an empty array. Example: [A, this,
            // destroyed B] with includeSelf false stores [A.Selectable].
            config.SelectableList.SelectableList = (nodes ?? new List<Node>())
                .Where(n => n && (includeSelf || n != this))
                .Select(n => n.Selectable)
                .ToArray();
            return this;
        }
    }
}
