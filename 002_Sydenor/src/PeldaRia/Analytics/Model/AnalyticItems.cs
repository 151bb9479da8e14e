using System.Collections.Generic;

namespace PeldaRia.Analytics.Model
{
    /// <summary>
    /// One analytics event: a name, a schema version and named values.
    /// </summary>
    public class AnalyticEvent : IAnalyticItem
    {
        public string Name { get; set; }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public string Version { get; set; }

        /// <summary>
        /// Events with the same id count once.
        /// </summary>
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// Values sent along with events: with all of them, or with those named in ApplyFor.
    /// </summary>
    public class AnalyticContext : IAnalyticItem
    {
        public string Name { get; set; }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public string Version { get; set; }

        public HashSet<string> ApplyFor { get; } = new HashSet<string>();
    }
}

namespace PeldaRia.Analytics.Model
{
    /// <summary>
    /// The user that analytics events are about.
    /// </summary>
    public class SubjectSetupData
    {
        public string FirebaseUid { get; set; }

        public string LanguageCode { get; set; }
    }
}
