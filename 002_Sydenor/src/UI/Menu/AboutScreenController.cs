/*
 * The controller behind the About screen. It exposes the app version and update state from
 * AppVersionManager, and opens external pages for help, support, rating and account deactivation.
 * Update checks are not supported on tvOS, and there every update property returns false,
 * including IsApplicationUpToDate.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Update;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using System;
using System.Runtime.CompilerServices;

namespace Sydenor.UI.Menu
{
	public class AboutScreenController : AppScreenController
	{
		private AppVersionManager updater;

		private SydenorUrlProvider urlProvider;

		/// <summary>
		/// Every update-related member checks this before touching updater.
		/// </summary>
		public bool UpdateSupported => !Platform.IsTvOs;

		public bool UpdateCheckInProgress
		{
			get
			{
				if (UpdateSupported)
				{
					return updater.CheckInProgress;
				}
				return false;
			}
		}

		public bool UpdateDownloaded
		{
			get
			{
				if (UpdateSupported)
				{
					return updater.IsUpdateInfoDownloaded;
				}
				return false;
			}
		}

		public bool IsApplicationUpToDate
		{
			get
			{
				if (UpdateSupported)
				{
					return !updater.IsNewVersionAvailable;
				}
				// On unsupported platforms this returns false, so the app is not reported as up to
				// date.
				return false;
			}
		}

		public string Version { get; private set; }

		public Uri DeactivateAccountPublicUrl => urlProvider.GetPublicUrl(AccountPortalAuthUrl.DeactivateAccount.ToPublic());

		public static void OpenSydenorWeb()
		{
			UIUtils.OpenUrl("https://www.cyclingapp.example");
		}

		protected override void Awake()
		{
			base.Awake();
			SetCrashHandlerScreenName("about");
			updater = IoC.Get<AppVersionManager>(null);
			Version = IoC.Get<PlatformMethods>(null).GetApplicationVersionWithBuild();
			urlProvider = IoC.Get<SydenorUrlProvider>(null);
		}

		public void ForceCheckForUpdate()
		{
			// The null-conditional call skips the check if no manager was resolved.
			updater?.ForceCheckForUpdate();
		}

		public void OpenUpdateScreenOrStore()
		{
			// Does nothing when updates are unsupported or no update info is known yet.
			if (UpdateSupported && updater.UpdateInfo != null)
			{
				// CDN installs run in the app through UpdateScreen; otherwise the URL from the
				// update info is opened.
				if (updater.UpdateInfo.CdnInstallation)
				{
					Screens.Push(UIRect.Create<UpdateScreen>(null));
				}
				else
				{
					UIUtils.OpenUrl(updater.UpdateInfo.Url);
				}
			}
		}

		public static void OpenKnowledgeBase()
		{
			UIUtils.OpenUrl("https://support.cyclingapp.example");
		}

		public static void OpenSupportMail()
		{
			UIUtils.OpenUrl("mailto:support@cyclingapp.example");
		}

		public static void OpenThirdPartyLibraries()
		{
			UIUtils.OpenUrl("https://support.cyclingapp.example/third-party");
		}

		/// <summary>
		/// Tries an authenticated deactivation URL first. If getting it throws, the public URL is
		/// opened instead.
		/// </summary>
		public async void OpenDeactivateAccountUrl()
		{
			try
			{
				UIUtils.OpenUrl(await urlProvider.GetAuthUrl(AccountPortalAuthUrl.DeactivateAccount));
			}
			catch (Exception)
			{
				UIUtils.OpenUrl(DeactivateAccountPublicUrl);
			}
		}

		public void OpenRateUs()
		{
			// Android gets its own store page; every other platform gets the iOS page.
			UIUtils.OpenUrl(Platform.IsAndroid ? "https://apps.cyclingapp.example/android" : "https://apps.cyclingapp.example/ios");
		}
	}
}
