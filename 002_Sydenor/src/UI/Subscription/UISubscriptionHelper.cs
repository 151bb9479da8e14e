/*
 * Turns an in-app store exception into one localized message for the user. A native failure
 * reason, or certain exception types, pick a reason text that is then inserted into the
 * subscriptionPurchaseFailedErrorMessage template. A deferred purchase produces its own complete
 * message instead. Any exception that matches no case gets the unknown-error text.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using UnityEngine.Purchasing;

namespace Sydenor.UI.Subscription
{
    public static class UISubscriptionHelper
    {
        public static string HandleException(InAppStoreException exception)
        {
            // failureReason is a fragment that gets wrapped in the template. errorMessage is a
            // finished message that skips the template.
            string failureReason = null, errorMessage = null;

            switch (exception)
            {
                case InAppNativePurchaseException iapNativeEx:
                    {
                        // Each native failure code maps to its own Backend key. Unknown and any
                        // unlisted code share the unknown-reason text, so every code yields a
                        // reason.
                        switch (iapNativeEx.FailureReason)
                        {
                            case PurchaseFailureReason.PurchasingUnavailable:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonPurchasingUnavailableErrorMessage");
                                break;
                            case PurchaseFailureReason.ExistingPurchasePending:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage");
                                break;
                            case PurchaseFailureReason.ProductUnavailable:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonProductUnavailableErrorMessage");
                                break;
                            case PurchaseFailureReason.SignatureInvalid:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonSignatureInvalidErrorMessage");
                                break;
                            case PurchaseFailureReason.UserCancelled:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonUserCancelledErrorMessage");
                                break;
                            case PurchaseFailureReason.PaymentDeclined:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonPaymentDeclinedErrorMessage");
                                break;
                            case PurchaseFailureReason.DuplicateTransaction:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonDuplicateTransactionErrorMessage");
                                break;
                            case PurchaseFailureReason.Unknown:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage");
                                break;
                            default:
                                failureReason = I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage");
                                break;
                        }

                        break;
                    }
                // A purchase already in progress reuses the text for a pending native purchase.
                case InAppPurchaseInProgressException _:
                    failureReason = I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage");
                    break;
                // Only the deferred case sets errorMessage directly, so it bypasses the failure
                // template below.
                case InAppDeferredPurchaseException _:
                    errorMessage = I18n.Backend.Get("subscriptionDeferredPurchaseMessage");
                    break;
                case InAppPurchaseCompletionException _:
                    failureReason = I18n.Backend.Get("iapPurchaseBindingFailureReasonUnspecifiedErrorMessage");
                    break;
            }

            // A null exception matches no type pattern and falls through to here with both values
            // null, as does any unlisted exception type. In that case the result is the
            // unknown-error text from the Dashboard table.
            if (string.IsNullOrEmpty(errorMessage))
            {
                // For example, PaymentDeclined sets the Backend payment-declined text as
                // failureReason. That text is then passed as the argument of the Dashboard failure
                // template.
                errorMessage = string.IsNullOrEmpty(failureReason)
                    ? I18n.Dashboard.Get("iapPurchaseFailureReasonUnknownErrorMessage")
                    : I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", failureReason);
            }

            return errorMessage;
        }
    }
}
