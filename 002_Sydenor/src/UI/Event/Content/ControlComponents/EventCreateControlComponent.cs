/*
 * Opens the event-creation page. It first asks the URL provider for an authenticated link. If
 * anything in that path throws, it opens the public link instead.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Event.Content.ControlComponents
{
    public class EventCreateControlComponent : AppScreenController
    {
        private SydenorUrlProvider urlProvider;
        
        protected override void Awake()
        {
            base.Awake();
            
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }
        
        /// <summary>
        /// Being async void, it handles every exception inside the catch below, so none escapes.
        /// </summary>
        public async void OpenCreateEventLink()
        {
            try
            {
                var authUrl = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.EventCreate);
        
                // If the view was destroyed while the link was being fetched, nothing is opened.
                if (IsDestroyed)
                    return;
            
                UIUtils.OpenUrl(authUrl);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.EventCreate.ToPublic()));
            }
        }
    }
}
