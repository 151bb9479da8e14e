/*
 * Shows the workout's route as one row: a thumbnail on the left, the name and attribute values
 * (length, climb) beside it, and a download button plus an optional change button on the right.
 * The row starts in a loading state from Initialize. Set fills it from a RouteDetail and leaves
 * that state, and ShowLoading(true) hides the content again and discards the attribute views.
 * Click handlers come in through set-only properties, and the IFilterSection methods give
 * navigation nodes only once the row has loaded.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Node = Sydenor.UI.Common.Navigation.Node;
using Sydenor.Backend.Translation;
using Sydenor.UI.Route.Content;

namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public class ChangeRouteView : UIRect, IFilterSection
    {
        private const string PlaceholderImagePath = "Images/Design3/Tiles/image-route-placeholder";
        private const float HorizontalSpacing = 24f;
        private const float ButtonSpacing = 16f;

        private UILabel routeLabel;
        private DownloadRouteButton downloadButton;
        private SimpleButton changeButton;
        /// <summary>
        /// LayoutChildren copies the image height into the row's Height, so this size fixes how
        /// tall the row is.
        /// </summary>
        private readonly Vector2 imageSize = new Vector2(106, 80);
        private UICachedRawImageView routeImage;
        private UIRect content;

        private LoadingView loadingView;
        /// <summary>
        /// Views built by AddAttribute for the current route; they live under content and are
        /// destroyed by ClearAttributes.
        /// </summary>
        private readonly List<UIRect> attributes = new List<UIRect>();

        /// <summary>
        /// Each assignment adds the handler with +=, so assigning twice leaves both handlers
        /// subscribed.
        /// </summary>
        public Action DownloadButtonAction
        {
            set => downloadButton.Action += value;
        }

        public Action ChangeButtonAction
        {
            set => changeButton.Action += value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = LayoutChildrenModeType.Width;
            // Every visible child except the loading view sits under content, so hiding content in
            // ShowLoading hides the whole row at once.
            content = Create<UIRect>(transform, "content");

            routeLabel = LabelFactory.Design3.Create(content.transform, "routeLabel",
                LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default, "Route name");
            routeLabel.EnableWordWrapping = true;
            routeLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            downloadButton = Create<DownloadRouteButton>(content.transform, "downloadButton");
            ButtonFactory.Design3.Style(downloadButton, ButtonStyles.Secondary.LargeRoundIcon);
            downloadButton.Label.Hidden = true;
            downloadButton.SetPreferredSize();
            
            changeButton = ButtonFactory.Design3.Create(content.transform, "changeButton",
                ButtonStyles.Secondary.Large, I18n.Get("WorkoutSettingsChangeButton"));

            routeImage = Create<UICachedRawImageView>(content.transform, "routeImage");
            routeImage.Size = imageSize;
            routeImage.Texture = Resources.Load<Texture>(PlaceholderImagePath);
            
            loadingView = Create<LoadingView>(transform, "loadingView");
            // Until Set is called the row stays in this state, which also keeps it out of
            // navigation.
            ShowLoading(true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Buttons are placed from the right edge inward, and the label takes the width left
            // between the image and the buttons. With Width 800, a 200-wide change button and a
            // 64-wide download button, change spans 600–800 and download spans 520–584. The label
            // then gets 520 − 16 − (106 + 24) = 374, starting at x 130.
            routeImage.Position = Vector2.zero;
            changeButton.Right = Width;
            downloadButton.Right = changeButton.Left - ButtonSpacing;
            changeButton.CenterY = downloadButton.CenterY = routeImage.CenterY;
            var freeWidth = downloadButton.Left - ButtonSpacing - (routeImage.Right + HorizontalSpacing);
            routeLabel.Width = freeWidth;
            routeLabel.Left = routeImage.Right + HorizontalSpacing;
            routeLabel.Top = routeImage.Top;

            // Active attribute views start under the label's left edge, sit bottom-aligned with
            // the image, and each one is placed 24 past the previous one; inactive ones take no
            // space.
            if (attributes.Any(x=>x.Active))
            {
                float left  = routeLabel.Left;
                foreach (var attribute in attributes)        
                {
                    if (attribute.Active)
                    {
                        attribute.Left   = left;
                        attribute.Bottom = routeImage.Bottom;

                        left += attribute.Width + HorizontalSpacing;
                    }
                }
            }

            loadingView.Size = Size;
            loadingView.Center = Size * 0.5f;
            
            // Size up
            Height = routeImage.Height;
        }

        /// <summary>
        /// Showing the loading view also destroys the attribute views; passing false does not bring
        /// them back, only Set rebuilds them.
        /// </summary>
        public void ShowLoading(bool show)
        {
            loadingView.Active = content.Hidden = show;

            if (show)
            {
                ClearAttributes();
            }
        }
        
        public void Set(RouteDetail data, bool routeCanBeChanged)
        {
            // Null data is ignored, so the row keeps its current state, including loading.
            if (data == null)
            {
                return;
            }
            
            ShowLoading(false);
            routeLabel.Text = data.RouteOverview.Name;

            // Clearing Url and reloading the placeholder shows the placeholder until the new URL
            // is set; when the route has no small thumbnail the Url stays null and the placeholder
            // remains.
            routeImage.Url = null;
            routeImage.Texture = Resources.Load<Texture>(PlaceholderImagePath);
            routeImage.Url = data.RouteOverview.Thumbnails?.Small?.ToString();

            // ShowLoading(false) does not clear attributes, so they are cleared here before length
            // and then climb are added, so views from a previous route do not pile up.
            ClearAttributes();
            var formatter =new RouteDetailFormatter(data);
            AddAttribute(formatter.Length);
            AddAttribute(formatter.UpClimb);
            // An inactive change button is also left out of navigation, because GetNodes passes
            // null for it.
            changeButton.Active = routeCanBeChanged;
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();
        }

        public void UpdateDownloadButton(Backend.Route.Video.RouteVideoDownloadStatus status, Backend.Route.Video.RouteVideoDownloadProgress progress)
        {
            downloadButton.Set(status, progress);
        }

        protected void AddAttribute(ApiBaseFormatter formatter, bool showIcon = true)
        {
            attributes.Add(formatter.CreateValueView(content.transform, LabelStyles.Text24Bold,
                Colors.Design3.Text.Muted, showIcon));
        }

        protected void ClearAttributes()
        {
            attributes.ForEach(x => Destroy(x.gameObject));
            attributes.Clear();
        }

        /// <summary>
        /// When the change button is inactive, null goes to navigation.Add, and both callers treat
        /// the resulting change node as possibly null.
        /// </summary>
        private (Node downloadButton, Node changeButton) GetNodes(UI.Common.Navigation.UINavigation navigation)
            => (navigation.Add(downloadButton.ButtonComponent),
                navigation.Add(changeButton.Active ? changeButton.ButtonComponent : null));

        public Node.NavBox GetBorderNodes(UI.Common.Navigation.UINavigation navigation)
        {
            if (loadingView.Active)
            {
                return null;
            }

            var (downloadButton, changeButton) = GetNodes(navigation);
            // The change button is the entry node when shown, otherwise the download button.
            return new Node.NavBox(changeButton ?? downloadButton);
        }

        public void Navigation(UI.Common.Navigation.UINavigation navigation, Node.NavBox neighbours, RectTransform panel, bool last)
        {
            if (loadingView.Active)
            {
                return;
            }

            var (downloadButton, changeButton) = GetNodes(navigation);
            // Download links right to the change button, or to the outer right neighbour when that
            // button is hidden; the change button links back left to download. Up and down go to
            // the neighbouring sections for both.
            downloadButton.Left(neighbours.Left)
                .Right(changeButton ?? neighbours.Right)
                .Up(neighbours.Top)
                .Down(neighbours.Bottom);
            changeButton?.Left(downloadButton)
                .Right(neighbours.Right)
                .Up(neighbours.Top)
                .Down(neighbours.Bottom);
        }

        public Action NeedsNavigationUpdate { get; set; }
    }
}
