// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Requests): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Requests
{
    public class FeatureFlagBff
    {
        public string Flag { get; set; }
        public FeatureFlagType Type { get; set; }
        public FeatureFlagBff() { }
        public FeatureFlagBff(string flag, FeatureFlagType type) { Flag = flag; Type = type; }
    }
    public class FeatureFlagContext
    {
        public string Kind { get; set; }
        public string Key { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
    }
    public enum GetEventsContentType { Active, Finished, JOINED, ONGOING, SYDENOR, UPCOMING }
    public class RateBoxRatingRequestBody
    {
        public string Feedback { get; set; }
        public bool NotNow { get; set; }
        public int Rating { get; set; }
    }
    public enum FeatureFlagType { Bool, Int, Float, String }
}
