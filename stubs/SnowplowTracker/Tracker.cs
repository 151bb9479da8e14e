// Stand-in for the Snowplow Unity tracker: events, contexts, subject and session, and an emitter that posts events to the collector endpoint over HTTP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SnowplowTracker.Events;
using SnowplowTracker.Payloads;
using SnowplowTracker.Payloads.Contexts;

namespace SnowplowTracker.Payloads
{
    public class SelfDescribingJson
    {
        public SelfDescribingJson(string schema, object data)
        {
            Schema = schema;
            Data = data;
        }

        [JsonProperty("schema")] public string Schema { get; }
        [JsonProperty("data")] public object Data { get; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    public class TrackerPayload
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            if (!string.IsNullOrEmpty(value)) Values[key] = value;
        }
    }
}

namespace SnowplowTracker.Payloads.Contexts
{
    public interface IContext
    {
        SelfDescribingJson GetJson();
    }

    public class GenericContext : IContext
    {
        public GenericContext(string schema, IDictionary<string, object> data)
        {
            Schema = schema;
            Data = new Dictionary<string, object>(data);
        }

        public string Schema { get; }
        public Dictionary<string, object> Data { get; }

        public SelfDescribingJson GetJson() => new SelfDescribingJson(Schema, Data);
    }
}

namespace SnowplowTracker.Events
{
    public interface IEvent
    {
        string EventId { get; }
        List<IContext> GetContexts();
        TrackerPayload GetPayload();
    }

    // A self-describing (unstructured) event: a schema and its data, with optional custom contexts.
    public class SelfDescribing : IEvent
    {
        public SelfDescribing(string schema, object data, List<IContext> contexts = null)
        {
            EventData = new SelfDescribingJson(schema, data);
            Contexts = contexts ?? new List<IContext>();
        }

        public SelfDescribingJson EventData { get; }
        public List<IContext> Contexts { get; }
        public string EventId { get; } = Guid.NewGuid().ToString();
        public long Timestamp { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public List<IContext> GetContexts() => Contexts;

        public TrackerPayload GetPayload()
        {
            var payload = new TrackerPayload();
            payload.Add("e", "ue");
            payload.Add("eid", EventId);
            payload.Add("dtm", Timestamp.ToString());
            payload.Add("ue_pr", new SelfDescribingJson("iglu:com.snowplowanalytics.snowplow/unstruct_event/jsonschema/1-0-0", EventData).ToString());
            return payload;
        }
    }
}

namespace SnowplowTracker
{
    public class Subject
    {
        public string UserId { get; private set; }
        public string Platform { get; private set; } = "pc";
        public string Language { get; private set; }
        public string ScreenResolution { get; private set; }

        public Subject SetUserId(string userId) { UserId = userId; return this; }
        public Subject SetPlatform(string platform) { Platform = platform; return this; }
        public Subject SetLanguage(string language) { Language = language; return this; }
        public Subject SetScreenResolution(int width, int height) { ScreenResolution = $"{width}x{height}"; return this; }

        public void AddTo(TrackerPayload payload)
        {
            payload.Add("uid", UserId);
            payload.Add("p", Platform);
            payload.Add("lang", Language);
            payload.Add("res", ScreenResolution);
        }
    }

    // A client session that expires after a time without events (shorter timeout in the background).
    public class Session
    {
        private readonly TimeSpan foregroundTimeout;
        private readonly TimeSpan backgroundTimeout;
        private DateTime lastAccess = DateTime.UtcNow;
        private bool background;
        private string firstEventId;

        public Session(TimeSpan foregroundTimeout, TimeSpan backgroundTimeout, string userId = null)
        {
            this.foregroundTimeout = foregroundTimeout;
            this.backgroundTimeout = backgroundTimeout;
            UserId = userId ?? Guid.NewGuid().ToString();
            SessionId = Guid.NewGuid().ToString();
            SessionIndex = 1;
        }

        public string UserId { get; }
        public string SessionId { get; private set; }
        public string PreviousSessionId { get; private set; }
        public int SessionIndex { get; private set; }
        public bool IsChecking { get; private set; }

        public void SetBackground(bool inBackground) => background = inBackground;
        /// <summary>
        /// Only sets a flag, so a timeout is checked only when the next event's session context is
        /// built. The Snowplow tracker's session checker runs on a timer instead.
        /// </summary>
        public void StartChecker() => IsChecking = true;
        public void StopChecker() => IsChecking = false;

        // Starts a new session when the current one timed out.
        public void CheckSession()
        {
            var timeout = background ? backgroundTimeout : foregroundTimeout;
            if (DateTime.UtcNow - lastAccess <= timeout) return;
            PreviousSessionId = SessionId;
            SessionId = Guid.NewGuid().ToString();
            SessionIndex++;
            firstEventId = null;
        }

        public IContext GetSessionContext(string eventId)
        {
            if (IsChecking) CheckSession();
            lastAccess = DateTime.UtcNow;
            firstEventId ??= eventId;
            return new GenericContext("iglu:com.snowplowanalytics.snowplow/client_session/jsonschema/1-0-1", new Dictionary<string, object>
            {
                ["userId"] = UserId,
                ["sessionId"] = SessionId,
                ["sessionIndex"] = SessionIndex,
                ["previousSessionId"] = PreviousSessionId,
                ["storageMechanism"] = "LOCAL_STORAGE",
                ["firstEventId"] = firstEventId
            });
        }
    }

    // Posts events in the collector's payload_data form to {endpoint}/com.snowplowanalytics.snowplow/tp2.
    public class Emitter
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Uri collectorUri;

        public Emitter(string endpoint)
        {
            var uri = endpoint.Contains("://") ? endpoint : "https://" + endpoint;
            collectorUri = new Uri(uri.TrimEnd('/') + "/com.snowplowanalytics.snowplow/tp2");
        }

        /// <summary>
        /// Sends the given events at once in one POST and reports only whether the status code was
        /// a success. The Snowplow tracker's emitters keep events in a local store, send them in
        /// batches and retry failed sends.
        /// </summary>
        public async Task<bool> SendAsync(IEnumerable<TrackerPayload> payloads)
        {
            var sent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            var body = new SelfDescribingJson("iglu:com.snowplowanalytics.snowplow/payload_data/jsonschema/1-0-4",
                payloads.Select(p => new Dictionary<string, string>(p.Values) { ["stm"] = sent }).ToList());
            using var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync(collectorUri, content);
            return response.IsSuccessStatusCode;
        }
    }

    public class Tracker
    {
        private readonly Emitter emitter;

        public Tracker(Emitter emitter, string trackerNamespace, string appId, Subject subject = null, Session session = null)
        {
            this.emitter = emitter;
            Namespace = trackerNamespace;
            AppId = appId;
            Subject = subject;
            Session = session;
        }

        public string Namespace { get; }
        public string AppId { get; }
        public Subject Subject { get; set; }
        public Session Session { get; set; }

        /// <summary>
        /// Returns the emitter's send task, while the Snowplow tracker's Track queues the event on
        /// its emitter and returns nothing.
        /// </summary>
        public Task<bool> TrackAsync(IEvent newEvent) => TrackAllAsync(new[] { newEvent });

        public Task<bool> TrackAllAsync(IEnumerable<IEvent> events) => emitter.SendAsync(events.Select(Build).ToList());

        private TrackerPayload Build(IEvent e)
        {
            var payload = e.GetPayload();
            // A fixed value, where the Snowplow tracker writes its own version.
            payload.Add("tv", "unity-standin");
            payload.Add("tna", Namespace);
            payload.Add("aid", AppId);
            Subject?.AddTo(payload);
            var contexts = e.GetContexts().ToList();
            if (Session != null) contexts.Add(Session.GetSessionContext(e.EventId));
            // Contexts, like the event body under ue_pr, always go as plain JSON. The Snowplow
            // tracker base64-encodes them by default, as cx and ue_px.
            if (contexts.Count > 0)
                payload.Add("co", new SelfDescribingJson("iglu:com.snowplowanalytics.snowplow/contexts/jsonschema/1-0-1",
                    contexts.Select(c => c.GetJson()).ToList()).ToString());
            return payload;
        }
    }
}
