/*
 * Data model for a ride tutorial scenario read with System.Text.Json. It holds an ordered list of
 * steps, and the JSON "type" value, "message", "click" or "action", chooses each step's concrete
 * class. Every step carries its appearance time in seconds.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Tutorial.Model
{
    public class RideTutorialScenario
    {
        [JsonPropertyName("steps")]
        public List<Step> Steps { get; set; }
        
        [JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
        [JsonDerivedType(typeof(MessageStep), "message")]
        [JsonDerivedType(typeof(ClickStep), "click")]
        [JsonDerivedType(typeof(ActionStep), "action")]
        public abstract class Step
        {
            [JsonPropertyName("appearance")]
            public double AppearanceTimeSec { get; set; }
        }

        public class MessageStep: Step
        {
            [JsonPropertyName("title")]
            public string Title { get; set; }
            
            [JsonPropertyName("text")]
            public string Text { get; set; }
            
            [JsonPropertyName("highlight-element")]
            public string HighlightElement { get; set; }
            
            /// <summary>
            /// How long the message stays, in seconds, read from the "duration" key.
            /// </summary>
            [JsonPropertyName("duration")]
            public double DurationTimeSec { get; set; }
        }

        public class ClickStep: Step
        {
            [JsonPropertyName("target")]
            public string Target { get; set; }
        }

        public class ActionStep : Step
        {
            /// <summary>
            /// Known values of ActionType; the property itself is a free string, and
            /// deserialization does not check it against these.
            /// </summary>
            public const string SpawnRiders = "spawn-tutorial-riders";
            public const string ToggleDraftingTutorialRider = "toggle-drafting-tutorial-rider";
            public const string HideMessage = "hide-message";
            public const string QuitTutorial = "quit-tutorial";
            
            [JsonPropertyName("action")]
            public string ActionType { get; set; }
        }
    }
}
