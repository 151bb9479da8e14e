/*
 * A screen that hosts the Google login web view at a fixed size over a 70% black background, with
 * a close button at the top right. Awake adds the screen controller, which Initialize subscribes
 * to the view's token event before starting the view with the client id and secret from AppConfig.
 * The close button only closes the screen and raises no cancel event.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Event;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GoogleOAuthProvider;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.Auth;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Login.LoginGoogleWebBrowser
{
    public class GoogleOAuthProviderWebScreen : BaseScreen
    {
        GoogleOAuthProviderWebView view;
        UIButton closeButton;
        UIImage background;
        GoogleOAuthProviderScreenController screenController;

        protected override void Awake()
        {
            base.Awake();

            screenController = AddComponent<GoogleOAuthProviderScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            background = UIRect.Create<UIImage>(transform);
            background.Color = Colors.Black70;

            closeButton = ButtonFactory.Create(transform, null, null, Common.Factories.ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48f, 48f);
            closeButton.Image.Size = new Vector2(32f, 32f);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(() => {
                Close();
            });

            view = UIRect.Create<GoogleOAuthProviderWebView>(transform);
            // The view has a fixed size, and LayoutChildren only centres it.
            view.Size = new Vector2(754, 435);
            view.AccessTokenProvidedEvent += screenController.AccessTokenProvidedEvent;

            string clientId = AppConfig.FirebaseGoogleClientId;
            string clientSecret = AppConfig.FirebaseGoogleClientSecret;

            view.InitRequestParams(clientId, clientSecret);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            // The background is stretched to the screen's size on every layout pass.
            background.Size = Size;
            background.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            closeButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
        }
    }
}
