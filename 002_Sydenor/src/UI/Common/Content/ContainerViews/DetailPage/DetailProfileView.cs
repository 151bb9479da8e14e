/*
 * Base view for detail pages that shows a profile graph image across the available width and sizes
 * itself to that graph plus a bottom margin. Initialize creates the image with a blank texture,
 * and LayoutChildren stretches it and sets Height.
 */
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage
{
    public abstract class DetailProfileView<TContainer> : SingleDataContainerView<TContainer>
        where TContainer : IDataContentContainer<IContentData>
    {
        private const int GraphWidth = 1704;
        private const int GraphHeight = 168;
        private const float BottomMargin = 48;
        
        protected UIRawImageView routeProfile;

        protected override void Initialize()
        {
            base.Initialize();

            routeProfile = CreateProfileView("routeProfile");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // When the graph is missing or inactive, the view's Height is left as it was.
            if (routeProfile == null || !routeProfile.Active)
            {
                return;
            }

            routeProfile.Width = HorizontalSpace;
            routeProfile.Height = GraphHeight;
            routeProfile.Left = LeftMargin;
            routeProfile.Top = 0;

            // With the fixed graph height this gives 168 + 48 = 216.
            Height = routeProfile.Height + BottomMargin;
        }

        private UIRawImageView CreateProfileView(string goName)
        {
            UIRawImageView item = UIRect.Create<UIRawImageView>(transform, goName);
            // The blank texture is 1704x168 RGBA32 with a mipmap chain, and its size does not
            // change with the view's laid-out width.
            item.RawImage.Texture = new Texture2D(GraphWidth, GraphHeight, TextureFormat.RGBA32, true);
            item.Height = GraphHeight;
            return item;
        }
    }
}
