/*
 * Turns the app's analytic events into Snowplow self-describing events and sends them through one
 * tracker. BasicAnalyticDataRegistration is the entry point for who and what the events describe:
 * it forwards user changes to the subject factory and session manager, and context changes to the
 * context factory. The subject factory and session manager raise SubjectChanged and
 * SessionChanged. The publisher answers by swapping the tracker's subject or session, so it only
 * sees changes made after it subscribes. On each publish the event processor builds the payload
 * and asks the context factory for the contexts that apply, and afterwards every event goes back
 * to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Analytics.Model;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using SnowplowTracker;
using SnowplowTracker.Events;
using SnowplowTracker.Payloads.Contexts;
using UnityEngine;

namespace PeldaRia.Analytics.Snowplow
{
    /// <summary>
    /// Builds schema strings. A null version falls back to AnalyticsVersions.DefaultEventVersion,
    /// so name "screen_view" with version "1-0-0" gives
    /// iglu:{EventNamespace}/screen_view/jsonschema/1-0-0.
    /// </summary>
    internal static class SnowplowSchemas
    {
        /// <summary>
        /// The self-describing schema of an app event or context: iglu:{event namespace}/{name}/jsonschema/{version}.
        /// </summary>
        public static string Of(IAnalyticConfig config, string name, string version) =>
            $"iglu:{config.EventNamespace}/{name}/jsonschema/{version ?? AnalyticsVersions.DefaultEventVersion}";
    }

    /// <summary>
    /// The registered contexts; an event gets those that apply to all events or name it.
    /// </summary>
    public class BasicSnowplowContextFactory : ISnowplowContextFactory
    {
        private readonly IAnalyticConfig config;
        /// <summary>
        /// Receives each context this factory drops, so a registered context belongs to the factory
        /// until it is replaced or unregistered.
        /// </summary>
        private readonly IAnalyticContextPool contextPool;
        /// <summary>
        /// Keyed by context name, so there is at most one context per name. The dictionary is also
        /// the lock for every access, so reads and writes from different threads do not interleave.
        /// </summary>
        private readonly Dictionary<string, AnalyticContext> contexts = new Dictionary<string, AnalyticContext>();

        public BasicSnowplowContextFactory(IAnalyticConfig config, IAnalyticContextPool contextPool)
        {
            this.config = config;
            this.contextPool = contextPool;
        }

        public List<IContext> GetCustomContext(string eventName)
        {
            lock (contexts)
            {
                // A context with an empty ApplyFor goes to every event, and otherwise only to the
                // events it names; e.g. ApplyFor {"interaction"} is sent with interaction events
                // only. Each call builds fresh GenericContext objects and a new list from the
                // current parameters.
                return contexts.Values
                    .Where(c => c.ApplyFor.Count == 0 || c.ApplyFor.Contains(eventName))
                    .Select(c => (IContext)new GenericContext(SnowplowSchemas.Of(config, c.Name, c.Version), c.Parameters))
                    .ToList();
            }
        }

        /// <summary>
        /// A context replaces the one registered under its name.
        /// </summary>
        public void RegisterContext(AnalyticContext context)
        {
            lock (contexts)
            {
                // The replaced context goes back to the pool, unless it is the very same instance
                // being registered again, which would otherwise be pooled while still in use.
                if (contexts.TryGetValue(context.Name, out var old) && !ReferenceEquals(old, context)) contextPool.Return(old);
                contexts[context.Name] = context;
            }
        }

        public void UnregisterContext(string contextName)
        {
            lock (contexts)
            {
                // Removing an unknown name does nothing; a removed context is returned to the
                // pool.
                if (contexts.Remove(contextName, out var old)) contextPool.Return(old);
            }
        }
    }

    /// <summary>
    /// An app event as a self-describing Snowplow event carrying the contexts that apply to it.
    /// </summary>
    public class SnowplowEventProcessor : ISnowplowEventProcessor
    {
        private readonly IAnalyticConfig config;
        private readonly ISnowplowContextFactory contextFactory;

        public SnowplowEventProcessor(IAnalyticConfig config, ISnowplowContextFactory contextFactory)
        {
            this.config = config;
            this.contextFactory = contextFactory;
        }

        /// <summary>
        /// The parameters are copied into a new dictionary, so the payload does not share the
        /// event's own dictionary after the publisher returns the event to the pool.
        /// </summary>
        public IEvent Process(AnalyticEvent ae) =>
            new SelfDescribing(SnowplowSchemas.Of(config, ae.Name, ae.Version), new Dictionary<string, object>(ae.Parameters),
                contextFactory.GetCustomContext(ae.Name));
    }

    /// <summary>
    /// Who sends the events: the logged-in user, the app's platform and language, the screen size.
    /// </summary>
    public class BasicSnowplowUserSubjectFactory : ISnowplowUserSubjectFactory
    {
        private Subject subject;

        public event EventHandler SubjectChanged;

        /// <summary>
        /// Created lazily as an anonymous subject the first time anyone asks, e.g. when the
        /// publisher builds its tracker.
        /// </summary>
        public Subject GetSubject() => subject ??= NewSubject(null, null);

        public void RegisterUser(SubjectSetupData user)
        {
            // A null user gives the same anonymous subject as UnregisterUser.
            subject = NewSubject(user?.FirebaseUid, user?.LanguageCode);
            // Listeners such as the publisher swap in the new subject; without this the tracker
            // would keep sending with the old one.
            SubjectChanged?.Invoke(this, EventArgs.Empty);
        }

        public void UnregisterUser()
        {
            subject = NewSubject(null, null);
            SubjectChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Platform and screen size are read at creation, so a later change of screen size shows
        /// only in the next subject.
        /// </summary>
        private static Subject NewSubject(string userId, string language) =>
            new Subject()
                .SetUserId(userId)
                .SetPlatform(Application.isMobilePlatform ? "mob" : "pc")
                .SetLanguage(language)
                .SetScreenResolution(Screen.width, Screen.height);
    }

    /// <summary>
    /// The client session: a new one after 30 minutes without events (in the foreground or the background), and a
    /// new one for each user.
    /// </summary>
    public class SnowplowUserSessionManager : ISnowplowUserSessionManager
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(30);
        private Session session;
        /// <summary>
        /// Remembers StartChecking, so that a session created later by UnregisterUser starts its
        /// checker too.
        /// </summary>
        private bool checking;

        public event EventHandler SessionChanged;

        public Session GetSession() => session ??= NewSession();

        public void UserSessionActivityChanged(bool appOnBackground) => GetSession().SetBackground(appOnBackground);

        public void StartChecking()
        {
            checking = true;
            GetSession().StartChecker();
        }

        public void StopChecking()
        {
            checking = false;
            GetSession().StopChecker();
        }

        public void UnregisterUser()
        {
            // A logout starts a new session, and SessionChanged lets the publisher point its
            // tracker at it.
            session = NewSession();
            SessionChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetSessionUserId() => GetSession().UserId;

        private Session NewSession()
        {
            // The same 30-minute Timeout is passed for both timeouts.
            var newSession = new Session(Timeout, Timeout);
            if (checking) newSession.StartChecker();
            return newSession;
        }
    }

    /// <summary>
    /// Sends the app's events to the Snowplow collector of the settings, with the current subject and session.
    /// </summary>
    public class SnowplowAnalyticEventPublisher : IAnalyticEventPublisher
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private readonly ISnowplowEventProcessor eventProcessor;
        private readonly ISnowplowUserSubjectFactory subjectFactory;
        private readonly ISnowplowUserSessionManager sessionManager;
        /// <summary>
        /// Every event passed to PublishAllAsync is handed back here, whether it was sent or not.
        /// </summary>
        private readonly IAnalyticEventPool eventPool;
        private readonly Tracker tracker;

        public SnowplowAnalyticEventPublisher(IAnalyticConfig config, IBuildConfig buildConfig, ISnowplowEventProcessor eventProcessor,
            ISnowplowUserSubjectFactory subjectFactory, ISnowplowUserSessionManager sessionManager, IAnalyticEventPool eventPool)
        {
            this.eventProcessor = eventProcessor;
            this.subjectFactory = subjectFactory;
            this.sessionManager = sessionManager;
            this.eventPool = eventPool;
            // The tracker starts with the current subject and session; later ones arrive through
            // the events subscribed below.
            tracker = new Tracker(new Emitter(config.SnowplowEndpoint), config.EventNamespace, config.AppId,
                subjectFactory.GetSubject(), sessionManager.GetSession());
            subjectFactory.SubjectChanged += OnSubjectChanged;
            sessionManager.SessionChanged += OnSessionChanged;
            Log.Info("Snowplow collector {Endpoint}, build {Build}", config.SnowplowEndpoint, buildConfig?.BuildNumber);
        }

        /// <summary>
        /// A single event goes through the batch path, so it is also returned to the pool
        /// afterwards.
        /// </summary>
        public Task<bool> PublishAsync(AnalyticEvent ae) => PublishAllAsync(new[] { ae });

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            // Materialised once, so the processing and the pool return in finally walk the same
            // events even if the sequence is lazy.
            var list = events.ToList();
            try
            {
                // Every event is converted, with its contexts, before any is tracked; the result
                // of TrackAllAsync is passed on.
                return await tracker.TrackAllAsync(list.Select(eventProcessor.Process).ToList());
            }
            catch (Exception e)
            {
                // Any failure, in conversion or in sending, is logged and reported as false rather
                // than thrown.
                Log.Warn(e, "Sending {Count} analytics events failed", list.Count);
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so callers must not touch the events after
                // this call.
                foreach (var ae in list) eventPool.Return(ae);
            }
        }

        public void Dispose()
        {
            // Unsubscribing means the factories no longer hold this publisher.
            subjectFactory.SubjectChanged -= OnSubjectChanged;
            sessionManager.SessionChanged -= OnSessionChanged;
        }

        private void OnSubjectChanged(object sender, EventArgs e) => tracker.Subject = subjectFactory.GetSubject();

        private void OnSessionChanged(object sender, EventArgs e) => tracker.Session = sessionManager.GetSession();
    }

    /// <summary>
    /// The user, session and contexts the events go out with.
    /// </summary>
    public class BasicAnalyticDataRegistration : IAnalyticDataRegistration
    {
        private readonly ISnowplowUserSubjectFactory subjectFactory;
        private readonly ISnowplowUserSessionManager sessionManager;
        private readonly ISnowplowContextFactory contextFactory;
        /// <summary>
        /// The last subscription set by UpdateUserProperties; null until it is set, and again after
        /// UnregisterUser.
        /// </summary>
        private AnalyticsSubscriptionType? subscription;

        public BasicAnalyticDataRegistration(ISnowplowUserSubjectFactory subjectFactory, ISnowplowUserSessionManager sessionManager,
            ISnowplowContextFactory contextFactory)
        {
            this.subjectFactory = subjectFactory;
            this.sessionManager = sessionManager;
            this.contextFactory = contextFactory;
        }

        public void RegisterUser(SubjectSetupData subject) => subjectFactory.RegisterUser(subject);

        public void UnregisterUser()
        {
            // Logout resets the subject, starts a new session, drops the user context and forgets
            // the subscription, so nothing of the old user goes out with later events.
            subjectFactory.UnregisterUser();
            sessionManager.UnregisterUser();
            contextFactory.UnregisterContext(BaseAnalyticsConstants.BaseContext.UserContextName);
            subscription = null;
        }

        public void UserSessionActivityChanged(bool appOnBackground) => sessionManager.UserSessionActivityChanged(appOnBackground);

        /// <summary>
        /// The user context also carries the subscription last set with UpdateUserProperties.
        /// </summary>
        public void RegisterContext(AnalyticContext context)
        {
            // Only the user context is touched, and only once a subscription is known. The value
            // is written into the caller's own Parameters before registration.
            if (context.Name == BaseAnalyticsConstants.BaseContext.UserContextName && subscription != null)
            {
                // The enum name is lower-cased, e.g. a member named FooBar is sent as "foobar".
                context.Parameters[SubscriptionParamName] = subscription.Value.ToString().ToLowerInvariant();
            }
            contextFactory.RegisterContext(context);
        }

        public void UnregisterContext(string contextName) => contextFactory.UnregisterContext(contextName);

        public void StartChecking() => sessionManager.StartChecking();

        public void StopChecking() => sessionManager.StopChecking();

        public void UpdateUserProperties(AnalyticsSubscriptionType subscriptionType)
        {
            // Only stored here: it reaches the user context the next time that context is
            // registered, so set it before registering the user context.
            subscription = subscriptionType;
        }

        private const string SubscriptionParamName = "subscription";
    }
}
