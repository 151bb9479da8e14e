/*
 * Square tile for a route collection. It shows the name, a translated item count and a thumbnail,
 * and for a collection with no items it shows an empty view with its own title, description, icon
 * and link. Set binds the view model and then calls SetClickAction to choose what a click does.
 * SetGridMargins drops the pointer cursor class when that choice leaves no click action.
 */
using System;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles {
    public class RouteCollectionTile : Tile {
        private readonly Label title;
        private readonly Label count;
        private readonly RemoteImage image;
        
        private readonly VisualElement emptyView;
        private readonly Label emptyViewTitle;
        private readonly Label emptyViewDescription;
        private readonly RemoteImage emptyViewIcon;
        private readonly VisualElement emptyViewLink;
        
        public RouteCollectionTile(RouteCollectionTileViewModel data = null) : this(UitkTileAssets.GetRouteCollectionTile(TileSizeType.Square).CloneTree(), data) { }

        public RouteCollectionTile(VisualElement root, RouteCollectionTileViewModel data = null) : base(root) {
            title = root.AssertQ<Label>("TitleLabel");
            count = root.AssertQ<Label>("CountLabel");
            image = root.AssertQ<RemoteImage>("Image");
            
            emptyView = root.AssertQ("EmptyView");
            emptyViewTitle = root.AssertQ<Label>("Title");
            emptyViewDescription = root.AssertQ<Label>("Description");
            emptyViewIcon = root.AssertQ<RemoteImage>("Icon");
            emptyViewLink = root.AssertQ("Link");
            // The empty view starts hidden; Set shows it only for a collection with no items.
            emptyView.SetDisplay(false);

            if (data != null) {
                Set(data);
            }
        }

        public void Set(RouteCollectionTileViewModel data) {
            title.text = data.Name.ToUpper();
            count.text = I18n.Get("CollectionTileViewCountLabel", data.ItemsCount);
            image.Url = data.Thumbnail;

            if (data.ItemsCount > 0) {
                emptyView.SetDisplay(false);
            }
            else {
                emptyView.SetDisplay(true);
                emptyViewTitle.text = data.Name.ToUpper();
                emptyViewDescription.text = data.Description;
                // Icon priority is a remote IconUrl first, then a bundled texture for the
                // collection type; otherwise the icon is reset and hidden. For example, a
                // Downloaded collection with no IconUrl gets the download icon from Resources.
                Texture2D iconTex = GetCollectionIcon(data.CollectionType);

                if (!string.IsNullOrEmpty(data.IconUrl)) {
                    emptyViewIcon.SetImageSource(data.IconUrl);
                    emptyViewIcon.SetDisplay(true);
                }
                else if (iconTex != null) {
                    emptyViewIcon.SetImageSource(null, iconTex);
                    emptyViewIcon.SetDisplay(true);
                }
                else {
                    emptyViewIcon.ResetToDefault();
                    emptyViewIcon.SetDisplay(false);
                }
                // The link shows only when there is a remote action and the platform is not tvOS,
                // the same condition SetClickAction uses for its remote-action branch.
                emptyViewLink.SetDisplay(data.RemoteAction != null && !Platform.IsTvOs);
            }

            SetClickAction(data);
            Root.DeactivateChildrenPicking(false);
        }
        
        /// <summary>
        /// Public so callers can rebind the click with a workout selection id. Collections with
        /// items open the collection detail screen. Empty ones process the remote action where one
        /// exists and the platform is not tvOS. Otherwise the click action is cleared to null.
        /// </summary>
        public void SetClickAction(RouteCollectionTileViewModel data, string workoutSelectionId = null) {
            if (data.ItemsCount > 0) {
                // The lambda captures data and workoutSelectionId as they are at this call.
                ClickAction = () => Screens.Push(new CollectionDetailScreenAddress(data.Slug, "Route", workoutSelectionId: workoutSelectionId));
            }
            else if (data.RemoteAction != null && !Platform.IsTvOs) {
                ClickAction = () => {
                    data.RemoteAction.Process()?.AsyncCall();
                };
            }
            else {
                ClickAction = null;
            }
        }

        /// <inheritdoc />
        public override void SetGridMargins() {
            base.SetGridMargins();
            
            // remove pointer when no click event registered
            if (ClickAction == null) {
                Root.RemoveFromClassList("custom-cursor--pointer");
            }
        }

        /// <summary>
        /// Maps a collection type to a bundled icon path, and unlisted types give null.
        /// Resources.Load also returns null when no asset exists at the path, and Set treats either
        /// null as no icon.
        /// </summary>
        private static Texture2D GetCollectionIcon(RouteCollectionType collectionType) {
            string path = collectionType switch
            {
                RouteCollectionType.Favourite => "Images/Design3/Collections/icon-heart",
                RouteCollectionType.Created => "Images/Design3/Collections/icon-add-circle",
                RouteCollectionType.Downloaded => "Images/Design3/Collections/icon-download",
                RouteCollectionType.Unfinished => "Images/Design3/Collections/icon-ride-default",
                RouteCollectionType.Challenge => "Images/Design3/Collections/icon-challenge",
                _ => null
            };
            return path == null ? null : Resources.Load<Texture2D>(path);
        }
    }
}
