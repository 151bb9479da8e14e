/*
 * Shows a content author's name and avatar either as a static info view or as a button that opens
 * route search filtered to that author. Set picks one of four cases from the view model and the
 * flag, and in every case it shows one of the two sub-views and hides the other. The button path
 * finds any existing search screen, pops it along with everything above it, then pushes a new
 * search screen preloaded with the author's uid.
 */
using Sydenor.Backend;
using Sydenor.Backend.Content.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class AuthorElement : UitkTemplateScript
    {
        /// <summary>
        /// Static view used for the default, name-only, official and no-link cases; the button
        /// below is its clickable counterpart, and each has its own avatar and name elements.
        /// </summary>
        private readonly VisualElement info;
        private readonly RemoteImage infoAvatar;
        private readonly Label infoUsername;

        private readonly Button button;
        private readonly RemoteImage buttonAvatar;
        private readonly Label buttonUsername;

        /// <summary>
        /// Loaded from Resources on the first default render and kept for later calls.
        /// </summary>
        private Texture2D defaultAvatar;

        public AuthorElement(VisualElement root) : base(root)
        {
            info = root.AssertQ("InfoView");
            infoAvatar = info.AssertQ<RemoteImage>("Avatar");
            infoUsername = info.AssertQ<Label>("Username");

            button = root.AssertQ<Button>("Button");
            buttonAvatar = button.AssertQ<RemoteImage>("Avatar");
            buttonUsername = button.AssertQ<Label>("Username");
        }

        public void Set(CreatedByViewModel data, bool allowSearchLink = true)
        {
            // Null data, or data with neither uid nor name, falls back to the default branding.
            if (data == null || (string.IsNullOrEmpty(data.FirebaseUid) && string.IsNullOrEmpty(data.UserName)))
            {
                SetDefault();
                return;
            }

            // A name without a uid gives nothing to search by, so it is shown as plain text with
            // no avatar image.
            if (string.IsNullOrEmpty(data.FirebaseUid) && !string.IsNullOrEmpty(data.UserName))
            {
                SetPlain(data.UserName);
                return;
            }

            // Official accounts, and callers that pass allowSearchLink as false, get the
            // non-clickable view; every other author with a uid gets the search button.
            if (SydenorConstants.IsOfficialSydenorAccount(data.FirebaseUid) || !allowSearchLink)
            {
                info.SetDisplay(true);
                button.SetDisplay(false);

                infoAvatar.SetImageSource(data.ProfileImageUrl);
                infoUsername.text = data.UserName;
            }
            else
            {
                button.SetDisplay(true);
                info.SetDisplay(false);

                buttonAvatar.Url = data.ProfileImageUrl;
                buttonUsername.text = data.UserName;

                // The handler reads the uid from the data passed to this call.
                button.Clicked(() => OpenSearchWithUserFilter(data.FirebaseUid), "author");
            }
        }

        private void SetPlain(string username)
        {
            info.SetDisplay(true);
            button.SetDisplay(false);

            infoUsername.text = username;
            infoAvatar.SetImageSource(null);
        }

        private void SetDefault()
        {
            info.SetDisplay(true);
            button.SetDisplay(false);

            infoUsername.text = "Sydenor";

            if (defaultAvatar is null)
            {
                defaultAvatar = Resources.Load<Texture2D>("Images/avatar-sydenor");
            }
            infoAvatar.SetImageSource(null, defaultAvatar);
        }
        
        private void OpenSearchWithUserFilter(string firebaseUid)
        {
            RouteSearchScreen search = Screens.GetScreen<RouteSearchScreen>();

            // An existing search screen and every screen above it are popped first, so the
            // filtered search is pushed fresh rather than on top of the old one.
            if (search != null)
            {
                Screens.PopAbove(search, null);
                Screens.Pop(search);
            }

            RouteSearchScreen screen = UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
            screen.SetInitialUserFilter(firebaseUid);
            Screens.Push(screen);
        }
    }
}
