/*
 * Backs the create-event button: a click fetches an authenticated create-event link and opens it,
 * or opens the public link if fetching throws.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.UI.UIToolkit.Common.Elements;
using System;
using System.Threading.Tasks;
using Sydenor.UI.Common;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
	public class EventCreate : DetailContainerScript
	{
		private readonly SydenorUrlProvider urlProvider;

		public EventCreate(VisualElement root, EventCreateContainer container) : this(root)
		{
			InitContainer(container);
		}

		public EventCreate(VisualElement root) : base(root)
		{
			RegisterContainerLoaded<EventCreateContainer>(Set);
			urlProvider = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();
			
			root.Q<Button>("Button").AsyncClicked(ButtonClicked);
		}

		/// <summary>
		/// Registered as the container-loaded callback; the button needs no container data.
		/// </summary>
		public void Set(EventCreateContainer container)
		{
		}
		
		private async Task ButtonClicked()
		{
			try
			{
				var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.EventCreate);
				// Skips opening if the element left its panel while the URL was being fetched.
				if (Root.panel == null)
					return;
				UIUtils.OpenUrl(url);
			}
			catch
			{
				UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.EventCreate.ToPublic()));
			}
		}
	}
}
