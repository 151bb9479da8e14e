/*
 * Loads the user's terms-of-use consent state from the BFF during user data init and keeps it in
 * memory. The dialog check and the expiry check both read that one cached overview. Giving consent
 * confirms the latest effective term on the server and then marks the cache as up to date. If
 * loading fails, the overview stays null, so no dialog is shown and consent cannot be given.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using NLog;
using Sydenor.Backend.Tos.Model;

namespace Sydenor.Backend.Tos
{
    /// <summary>
    /// Holds the user's terms-of-use consent overview: whether the terms dialog must show, whether
    /// the accepted terms have expired, and records consent to the latest effective terms.
    /// </summary>
    public class TosManager : IUserDataLoader
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IBffTermsOfServiceClient client;
        private TosOverviewData? overview;

        public TosManager(IBffTermsOfServiceClient client)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Reports that data loading should wait for this loader, so the consent state is read
        /// before it is used.
        /// </summary>
        public bool WaitForDataInit => true;

        public async Task DataInit(CancellationToken ct)
        {
            try
            {
                var data = await client.GetLatestConsentOverviewAsync(ct);
                overview = data == null ? null : new TosOverviewData
                {
                    Status = Enum.TryParse<TosStatus>(data.Status, true, out var status) ? status : TosStatus.New,
                    LatestEffectiveTermId = data.LatestEffectiveTermId
                };
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Log.Warn(e, "Terms of use overview could not be loaded");
            }
        }

        /// <summary>
        /// Shows the dialog for any known status other than Latest, Expired included.
        /// </summary>
        public bool ShouldShowTos() => overview != null && overview.Status != TosStatus.Latest;

        public bool IsExpired() => overview?.Status == TosStatus.Expired;

        public async Task GiveConsent()
        {
            if (overview == null)
                return;
            // The local status changes only after the server call returns; if it throws, the
            // dialog will still show.
            await client.ConfirmConsentAsync(overview.LatestEffectiveTermId);
            overview.Status = TosStatus.Latest;
        }
    }
}
