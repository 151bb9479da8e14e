/*
 * Tuple-based counterpart of INavigable: it returns the left, right and upward border nodes and
 * links navigation through explicit neighbour nodes and a left RectTransform.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Common.Content.Layouts
{
    public interface INavigableLegacy
    {
        (Node left, Node right, List<Node> up) GetBorderNodes(UINavigation navigation);
        void Navigation(UINavigation navigation, Node topLeftNeighbour, Node leftNeighbour, RectTransform leftRect);
        Action NeedsNavigationUpdate { get; set; }
    }
}
