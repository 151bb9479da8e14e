/*
 * Creates one navigation highlight container per node type key on first use, and reuses it for
 * every later node with that key. The key is the node's explicit Type if set. Otherwise it is the
 * rect's class name, or "class/objectName", if ContainerCreator knows either of them, and
 * "default" when neither is known. The transform only matters when a key's container is first
 * created.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;
using ViewFilterPanel = Sydenor.UI.Common.Search.FilterPanel;
using UIDropdown = PeldaRia.UI.Dropdown.UIDropdown;
using UIDropdownItem = PeldaRia.UI.Dropdown.UIDropdownItem;
using UIToggleBar = PeldaRia.UI.ToggleBar.UIToggleBar;
using UIToggleBarItem = PeldaRia.UI.ToggleBar.UIToggleBarItem;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerCache
    {
        /// <summary>
        /// One container per key, shared by all nodes that resolve to that key.
        /// </summary>
        private readonly Dictionary<string, UINavigationContainer> highlightObjectCache =
            new Dictionary<string, UINavigationContainer>();

        public UINavigationContainer GetContainer(Node node, Transform transform)
        {
            var type = GetNodeType(node);

            var container = highlightObjectCache
                .GetValueOrDefault(type);

            // On a cache hit the transform argument is ignored.
            if (container != null)
                return container;

            return CreateAndAddContainer(transform, type);
        }

        private static string GetNodeType(Node node)
        {
            // An explicit Node.Type is returned as is, without being checked against
            // ContainerCreator.
            string type = node.Type;
            if (type != null)
                return type;

            // no explicit type - use the rect type instead
            type = node.Rect.GetType().Name;
            if (ContainerCreator(type) != null)
                return type;

            // For example, a rect of class UIButton named "Play" gives "UIButton", which is not
            // mapped, then "UIButton/Play", which is not mapped either, so the key becomes
            // "default".
            type = type + "/" + node.Rect.name;
            if (ContainerCreator(type) != null)
                return type;

            return "default";
        }

        private UINavigationContainer CreateAndAddContainer(
            Transform transform,
            string type)
        {
            var container = ContainerCreator(type)(transform);
            // New containers start at the origin and are positioned later by navigation.
            container.Position = Vector2.zero;
            // Add cannot hit a duplicate key here, because this is only reached when the key is
            // absent from the cache.
            highlightObjectCache.Add(type, container);
            return container;
        }

        public void HideCachedContainers()
        {
            // Containers are hidden but kept in the cache for reuse.
            foreach (var container in highlightObjectCache)
                container.Value.Active = false;
        }

        private static Func<Transform, UINavigationContainer> ContainerCreator(string type)
        {
            // "UISlider" and "UIBaseSlider" create the same class but under separate keys, which
            // gives two separate cached instances. Unknown keys return null.
            return type switch
            {
                "default" => transform => UIRect.Create<UINavigationContainerDefault>(transform),
                "UIDropdown" => transform => UIRect.Create<UINavigationContainerDropdown>(transform),
                "UIDropdownItem" => transform => UIRect.Create<UINavigationContainerDropdownItem>(transform),
                "UIToggleBar" => transform => UIRect.Create<UINavigationContainerToggleBar>(transform),
                "UIToggleBarTextItem" => transform => UIRect.Create<UINavigationContainerToggleBarTextItem>(transform),
                "SliderActivable" => transform => UIRect.Create<UINavigationContainerActivable>(transform),
                "UISlider" => transform => UIRect.Create<UINavigationContainerSlider>(transform),
                "UIBaseSlider" => transform => UIRect.Create<UINavigationContainerSlider>(transform),
                "RangeSliderInputView" => transform => UIRect.Create<UINavigationContainerRangeSliderInputView>(transform),
                _ => null
            };
        }
    }
}
