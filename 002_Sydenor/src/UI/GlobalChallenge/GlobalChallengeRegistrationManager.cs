/*
 * Calls the backend to register the user for the global challenge. Any exception from that call is
 * logged and shown to the user as an error toast with the same translated message. The returned
 * task therefore completes normally whether or not registration succeeded.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.Logging;

namespace Sydenor.UI.GlobalChallenge
{
    public class GlobalChallengeRegistrationManager : IGlobalChallengeRegistrationManager
    {
        private readonly GlobalChallengeManager globalChallengeManager;
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public GlobalChallengeRegistrationManager(GlobalChallengeManager globalChallengeManager)
        {
            // Rejects null at construction, so RegisterForChallengeAsync can use the field without
            // a null check.
            this.globalChallengeManager = globalChallengeManager ?? throw new ArgumentNullException(nameof(globalChallengeManager));
        }

        public async Task RegisterForChallengeAsync(CancellationToken ct = default)
        {
            try
            {
                // A cancelled token surfaces as an exception. The handlers below catch it too, so
                // cancellation also logs and shows the error toast.
                await globalChallengeManager.RegisterAsync(ct);
            }
            catch(BffApiErrorException bffEx)
            {
                Log.Warn("Attempt to register for global challenge failed because user is already registered. Status 409: {ErrorMessage}", bffEx.Message);
                new Toast(I18n.Get("GlobalChallengeJoinErrorMessage"), ToastStyle.Error).Show();
            }
            catch(HttpRequestException httpEx)
            {
                Log.Error(httpEx, "HTTP request failed during global challenge registration: {ErrorMessage}", httpEx.Message);
                new Toast(I18n.Get("GlobalChallengeJoinErrorMessage"), ToastStyle.Error).Show();
            }
            catch(Exception ex)
            {
                // Catches anything the earlier clauses did not match. C# requires this clause to
                // come after the more specific ones.
                Log.Error(ex, "Unexpected error occurred while registering for global challenge: {ErrorMessage}", ex.Message);
                new Toast(I18n.Get("GlobalChallengeJoinErrorMessage"), ToastStyle.Error).Show();
            }
        }
    }
}
