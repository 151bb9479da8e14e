/*
 * Base highlight container. It creates a NavigationHighlightView child, fits it to the container's
 * rect, grows its corner radii by Expansion, and recolours it with the node's base colour before
 * each move.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDefault : UINavigationContainer
    {
        private NavigationHighlightView view;
        /// <summary>
        /// Read once, in Initialize, and copied to the view. Subclasses override it to grow or
        /// shrink the highlight.
        /// </summary>
        protected virtual float Expansion { get; } = 10f;

        protected override void Initialize()
        {
            base.Initialize();
            view = UIRect.Create<NavigationHighlightView>(transform, "view");
            view.Expansion = Expansion;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            view.AlignWithRect(new Rect(0, 0, Width, Height));
        }

        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            var radius = base.GetCornerRadius(item);

            // A zero radius stays square. Otherwise every component grows, so with Expansion 10,
            // (0,8,0,8) becomes (10,18,10,18).
            if (radius != Vector4.zero)
                radius += Vector4.one * Expansion;

            return radius;
        }

        public override void SetBordersWithRadius(UIView item = null)
        {
            view.SetBordersWithRadius(GetCornerRadius(item));
        }

        public override bool BeforeContainerMove(Node node)
        {
            base.BeforeContainerMove(node);
            view.SetColors(node.BaseColor);
            return true;
        }
    }
}
