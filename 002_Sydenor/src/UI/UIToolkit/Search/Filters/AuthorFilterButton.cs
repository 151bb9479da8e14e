/*
 * Builds a search filter chip for one author, keyed by the slug "author-<uid>", that shows the
 * username and a round remote avatar. If the profile manager already holds the profile, the label
 * and image are set at once. Otherwise the button shows "..." and fetches the profile off the main
 * thread, then fills itself in back on the main thread. The avatar is a remote image layered over
 * a transparent 1x1 texture that every instance shares.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Utils.Threading;


namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class AuthorFilterButton : SearchFilterButton
    {
        /// <summary>
        /// Loaded once, when the class is first used, and shown by the remote image until its URL
        /// has loaded.
        /// </summary>
        private static readonly Texture2D PlaceholderImageTexture = Resources.Load<Texture2D>("Images/avatar-placeholder");
        /// <summary>
        /// Created lazily by the first SetImage call and reused by every button after that.
        /// </summary>
        private static Texture2D texturePlaceholder;

        public AuthorFilterButton(string userUid, IUserProfileManager userProfileManager)
        {
            Slug = $"author-{userUid}";
            var user = userProfileManager.GetByUid(userUid);
            if (user != null)
            {
                Set(user);
            }
            else
            {
                // A constructor cannot await, so the lookup is started here and the constructor
                // returns while the label still reads "...".
                SetAsync(userUid, userProfileManager).AsyncCall();
            }
        }

        public AuthorFilterButton(IPublicUserProfile user)
        {
            Slug = $"author-{user.FirebaseUid}";
            Set(user);
        }

        private void Set(IPublicUserProfile userData)
        {
            Name = userData.Username;
            Text = userData.Username;
            SetImage(userData.ProfileImageUrl);
        }

        private async System.Threading.Tasks.Task SetAsync(string userUid, IUserProfileManager userProfileManager)
        {
            Text = "...";
            // The lookup runs off the main thread, and the code switches back before touching UI
            // elements, which must only be changed on the main thread.
            await Awaitable.BackgroundThreadAsync();
            var userData = await userProfileManager.GetByUidAsync(userUid);
            await Awaitable.MainThreadAsync();
            // panel is null once the button has been detached from its UI tree, for example when
            // the group rebuilt its buttons during the lookup. A missing profile leaves the "..."
            // label in place.
            if (userData == null || ButtonElement.panel == null)
                return;
            Set(userData);
        }

        private void SetImage(string url)
        {
            if (texturePlaceholder == null)
            {
                texturePlaceholder = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                texturePlaceholder.SetPixel(0, 0, Color.clear);
                // Apply(false, true) uploads the pixel without mipmaps and drops the CPU-side
                // copy, since the texture is never edited again.
                texturePlaceholder.Apply(false, true);
            }

            icon.style.backgroundImage = new StyleBackground(texturePlaceholder);

            // The absolute offsets make the image overhang the icon by 5 above and below and by 10
            // on the left. The 50% radius on every corner rounds it into a circle or oval.
            var image = new BasicRemoteImage
            {
                style =
                {
                    position = Position.Absolute,
                    top = -5,
                    left = -10,
                    right = 0,
                    bottom = -5,
                    borderBottomLeftRadius = new Length(50f, LengthUnit.Percent),
                    borderBottomRightRadius = new Length(50f, LengthUnit.Percent),
                    borderTopLeftRadius = new Length(50f, LengthUnit.Percent),
                    borderTopRightRadius = new Length(50f, LengthUnit.Percent)
                },
                DefaultImage = PlaceholderImageTexture,
                Url = url
            };

            icon.Add(image);
        }
    }
}
