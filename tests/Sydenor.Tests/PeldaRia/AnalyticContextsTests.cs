/*
 * Registers failure contexts through an AnalyticEventManager and reads them back from the Snowplow
 * context factory, which shares the manager's context pool. A failure is filed only under its own
 * event name. Registering a second reason for the same name leaves one context that holds the
 * later reason.
 */
using System;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Snowplow;
using SnowplowTracker.Payloads.Contexts;
using Xunit;

namespace Sydenor.Tests.PeldaRia
{
    public class AnalyticContextsTests
    {
        [Fact]
        public void AFailureReasonGoesOnlyWithItsEventAndALaterOneReplacesIt()
        {
            // The same pool goes to both the factory and the manager, so the contexts the manager
            // registers are the ones GetCustomContext reads back.
            var contextPool = new AnalyticContextPool();
            var contexts = new BasicSnowplowContextFactory(new Config(), contextPool);
            var manager = new AnalyticEventManager(new AnalyticEventPool(), contextPool,
                new BasicAnalyticDataRegistration(new BasicSnowplowUserSubjectFactory(), new SnowplowUserSessionManager(), contexts));

            manager.RegisterEventFailedContext("login_failed", "timeout");
            // The context just filed under login_failed must not show up for the shorter name
            // login.
            Assert.Empty(contexts.GetCustomContext("login"));
            manager.RegisterEventFailedContext("login_failed", "refused");

            var context = (GenericContext)Assert.Single(contexts.GetCustomContext("login_failed"));
            Assert.Equal("iglu:com.example/event_failed_context/jsonschema/1-0-0", context.Schema);
            Assert.Equal("refused", context.Data["error_reason"]);
        }

        private class Config : IAnalyticConfig
        {
            public Uri AnalyticServiceUrl => null;
            public string SnowplowEndpoint => null;
            /// <summary>
            /// Only the namespace is read here: it is the part after iglu: in the schema checked
            /// above.
            /// </summary>
            public string EventNamespace => "com.example";
            public string ClientId => null;
            public string AppNameType => null;
            public string AppCode => null;
            public string AppVersion => null;
            public bool ForceNiceJson => false;
            public string AppId => null;
        }
    }
}
