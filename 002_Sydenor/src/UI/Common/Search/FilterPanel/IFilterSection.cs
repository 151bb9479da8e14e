/*
 * Navigation contract for one filter panel section, shaped like INavigable but also given the
 * panel RectTransform and whether the section is the last one. It also declares protected
 * direction constants of opposite sign for horizontal and vertical.
 */
using System;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Common.Search.FilterPanel
{
    public interface IFilterSection
    {
        protected const float HorizontalDirectivity = 1f;
        protected const float VerticalDirectivity = -1f;

        Node.NavBox GetBorderNodes(UINavigation navigation);
        void Navigation(UINavigation navigation, Node.NavBox neighbours, RectTransform panel, bool last);
        Action NeedsNavigationUpdate { get; set; }
    }
}
