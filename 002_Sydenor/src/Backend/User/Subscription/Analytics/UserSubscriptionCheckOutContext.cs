/*
 * Adds a currency and an amount as parameters to the analytics events "checkout_succesful" and
 * "checkout_failed". Init registers both event names after base initialization, and the fluent
 * With methods set values on the shared DataCollector and return this so they can be chained.
 */
using System;

using JetBrains.Annotations;

using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;

using UnityEngine;

namespace Sydenor.Backend.User.Subscription.Analytics
{
    /// <summary>
    /// Tracks subscription checkout context - currency and amount.
    /// </summary>
    [UsedImplicitly]
    public class UserSubscriptionCheckOutContext : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "checkout_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            DataCollector
                .WithApplyFor("checkout_succesful")
                .WithApplyFor("checkout_failed");
        }

        public UserSubscriptionCheckOutContext WithCurrency(string currency)
        {
            DataCollector.WithParameterValue("currency", currency);
            return this;
        }

        public UserSubscriptionCheckOutContext WithAmount(decimal amount)
        {
            // The amount is rounded to four decimal places before conversion to double, so
            // 12.345678 is reported as 12.3457.
            DataCollector.WithParameterValue("amount", new double?((double)Math.Round(amount, 4)));
            return this;
        }
    }
}
