/*
 * Shows an author filter button whose icon is the author's round avatar. Initialize hides the base
 * image and lays a 48x48 round raw image over it, starting with a shared placeholder. Set binds
 * the author. When the author has an image URL, it subscribes to MediaCache.ItemRefreshed and
 * tries the bytes already cached. The subscription is dropped once a texture is built or the view
 * is destroyed.
 */
using Sydenor.Backend.Http;
using Sydenor.Backend.User.Model;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Search
{
    public class AuthorFilterButtonExtraCrossView : FilterButtonExtraCrossView
    {
        /// <summary>
        /// Static, so all instances share one placeholder sprite, which is loaded on the first
        /// Initialize.
        /// </summary>
        private static Sprite userSpritePlaceholder;

        private UIRawImageView avatarImage;
        public IPublicUserProfile Author { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            if (userSpritePlaceholder == null)
            {
                userSpritePlaceholder = Resources.Load<Sprite>("Images/avatar-placeholder");
            }

            Image.Sprite = userSpritePlaceholder;
            // The base image keeps the placeholder but is fully transparent; avatarImage draws in
            // its place.
            Image.Alpha = 0;

            avatarImage = Create<UIRawImageView>(transform, "avatarImage");
            avatarImage.Size = new Vector2(48, 48);
            // A radius of half the 48-unit size turns the square image into a circle.
            avatarImage.SetCornerRadius(24);
            avatarImage.Texture = userSpritePlaceholder.texture;
            avatarImage.MaskChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            avatarImage.CenterY = image.CenterY;
            // Centred on the hidden base image, shifted 8 units to the left.
            avatarImage.CenterX = image.CenterX - 8;
        }

        public void Set(IPublicUserProfile author)
        {
            Set(author.Username, userSpritePlaceholder, author.FirebaseUid, true);
            // Reset to the placeholder so that a texture from an earlier Set call does not stay
            // visible.
            avatarImage.Texture = userSpritePlaceholder.texture;
            Author = author;
            if (string.IsNullOrEmpty(author.ProfileImageUrl))
            {
                return;
            }

            // Subscribing keeps the view listening for a refresh of this URL in case the cached
            // data cannot yet produce a texture.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
            DisplayImage(MediaCache.Get(author.ProfileImageUrl));
        }

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Refreshes for other authors' images are ignored.
            if (e.Url != Author.ProfileImageUrl)
            {
                return;
            }

            DisplayImage(e.Data);
        }

        private void DisplayImage(byte[] data)
        {
            var texture = UIUtils.CreateTexture(data);
            // With no texture, the placeholder stays and the handler stays subscribed, so a later
            // refresh can still supply the image.
            if (texture == null)
            {
                return;
            }

            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;

            avatarImage.Texture = texture;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so the cache event no longer calls into a destroyed view.
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
        }
    }
}
