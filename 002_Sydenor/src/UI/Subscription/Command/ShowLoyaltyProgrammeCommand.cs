/*
 * Handles the request to show the loyalty programme. When the app config says no external browser
 * can be used, it shows a QR dialog built from the URL provider through the command dispatcher.
 * Otherwise it opens the public loyalty programme URL directly.
 */
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia.UI;
using System;

namespace Sydenor.UI.Subscription.Command
{
	/// <summary>
	/// Carries no data; the dispatcher picks the processor below by this command's type alone.
	/// </summary>
	public class ShowLoyaltyProgrammeCommand : IAppCommand
	{

	}

	public class ShowLoyaltyProgrammeCommandProcessor : AppCommandProcessorBase<ShowLoyaltyProgrammeCommand>
	{
		private readonly SydenorUrlProvider urlProvider;

		public ShowLoyaltyProgrammeCommandProcessor(SydenorUrlProvider urlProvider)
		{
			this.urlProvider = urlProvider ?? throw new ArgumentNullException(nameof(urlProvider));
		}

		public override void Process(ShowLoyaltyProgrammeCommand command)
		{
			if (!AppConfig.CanUseExternalBrowser)
			{
				var dialog = UIRect.Create<QRDialog>();
				dialog.SetData(QRDialogViewModelFactory.CreateLoyaltyProgramme(urlProvider));
				UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog));
				return;
			}

			UIUtils.OpenUrl(urlProvider.GetPublicUrl(AccountPortalPublicUrl.LoyaltyProgramme));
		}
	}
}
