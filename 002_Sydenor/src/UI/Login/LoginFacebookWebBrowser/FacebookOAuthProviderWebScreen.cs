/*
 * An overlay screen that hosts the Facebook login web view with a close button. Awake adds the
 * screen controller, which Initialize then subscribes to the view's token event before starting
 * the view with the configured Facebook app id. The close button raises UserCanceledEvent and then
 * closes the screen.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.Utils;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Event;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.ContentProvider.Container;
using System;
using Sydenor.UI.Sys.OAuthProviders;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Tiles;
using UnityEngine.Events;
using Facebook.Unity.Settings;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Login.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderWebScreen : OverlayScreen
    {
        FacebookOAuthProviderWebView view;
        UIButton closeButton;

        /// <summary>
        /// Backing store for UserCanceledEvent, raised only from the close button handler.
        /// </summary>
        private WeakEvent<EventHandler> userCanceledEvent;

        public FacebookOAuthProviderScreenController ScreenController { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            ScreenController = AddComponent<FacebookOAuthProviderScreenController>();
        }

        public event EventHandler UserCanceledEvent
        {
            add
            {
                userCanceledEvent += value;
            }
            remove
            {
                userCanceledEvent -= value;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            closeButton = ButtonFactory.Create(transform, null, null, Common.Factories.ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48f, 48f);
            closeButton.Image.Size = new Vector2(32f, 32f);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(CloseButtonOnClick);

            view = UIRect.Create<FacebookOAuthProviderWebView>(transform);
            // ScreenController must already be set by Awake, or this subscription has no target.
            view.AccessTokenProvidedEvent += ScreenController.AccessTokenProvidedEventViewHandling;

            log.Debug("Using FB Id: {AppId}", FacebookSettings.AppId);
            view.InitRequestParams(FacebookSettings.AppId);
        }

        void CloseButtonOnClick()
        {
            // Subscribers are told about the cancel before Close is called.
            ExceptionUtils.SafeInvoke(userCanceledEvent, new object[] { this, EventArgs.Empty }, log);
            Close();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The close button is anchored top right with offsets of 10. The view is resized to
            // 60% of the screen's width and 70% of its height and then centred again with its new
            // size; a 1920x1080 screen gives a 1152x756 view.
            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            closeButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);

            view.Size = new Vector2(Size.x * 0.6f, Size.y * 0.7f);
            view.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
