using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Nodes for a list view's visible rows, and the links that chain a list or a grid of nodes to
    /// each other and to the nodes around them. An outer node left null keeps that link as it is.
    /// </summary>
    public static class NavigationNodesFactory
    {
        /// <summary>
        /// Adds the visible rows in list order; first and last are null for an empty list.
        /// </summary>
        public static (List<Node> listNodes, Node firstNode, Node lastNode) GetListNodes(UINavigation navigation, UIListView listView)
        {
            var nodes = listView.VisibleItems.OrderBy(pair => pair.Key).Select(pair => navigation.Add(pair.Value.SelectableComponent)).ToList();
            return (nodes, nodes.FirstOrDefault(), nodes.LastOrDefault());
        }

        /// <summary>
        /// Chains the nodes top to bottom: the first leads up to firstNode, the last down to
        /// lastNode, every node right to right and left to parent.
        /// </summary>
        public static void CreateListNavigation(List<Node> listNodes, Node firstNode = null, Node right = null, Node lastNode = null, Node parent = null) =>
            CreateGridNavigation(listNodes, 1, firstNode, right, lastNode, parent);

        /// <summary>
        /// Links nodes laid out row by row in the given number of columns; the top row leads up to
        /// firstNode, the bottom row down to lastNode, the row ends to right and parent.
        /// </summary>
        public static void CreateGridNavigation(List<Node> nodes, int columns, Node firstNode = null, Node right = null, Node lastNode = null, Node parent = null)
        {
            columns = Math.Max(1, columns);
            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var column = i % columns;
                var up = i >= columns ? nodes[i - columns] : firstNode;
                var down = i + columns < nodes.Count ? nodes[i + columns] : lastNode;
                var left = column > 0 ? nodes[i - 1] : parent;
                var next = column < columns - 1 && i + 1 < nodes.Count ? nodes[i + 1] : right;
                if (up != null) node.Up(up);
                if (down != null) node.Down(down);
                if (left != null) node.Left(left);
                if (next != null) node.Right(next);
            }
        }
    }
}
