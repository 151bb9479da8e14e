/*
 * Builds the interaction event through chained calls. Most setters write their parameter straight
 * into DataCollector, while the button name is held back and decided on in SendAsync. Each setter
 * returns the collector so calls can chain before the final SendAsync.
 */
using System.Threading.Tasks;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;

namespace PeldaRia.UI.Analytics.Basic
{
    /// <summary>
    /// The event of the user acting on an element: which element, where, and its state.
    /// </summary>
    public class InteractionAnalyticsEventDataCollector : BaseGenericAnalyticsEventDataCollector
    {
        /// <summary>
        /// Held until SendAsync rather than written at once, because whether it is sent depends on
        /// interaction_id, which may be set later in the chain.
        /// </summary>
        private string buttonName;
        private bool alwaysIncludeButtonName;

        public override string EventName => "interaction";

        public InteractionAnalyticsEventDataCollector WithUid(string uid)
        {
            DataCollector.WithParameterValue("ui_id", uid);
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithInteractionId(string interactionId)
        {
            DataCollector.WithParameterValue("interaction_id", interactionId);
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithName(string name)
        {
            DataCollector.WithParameterValue("interaction_name", name);
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithButtonName(string name)
        {
            buttonName = name;
            return this;
        }

        /// <summary>
        /// Sends the button name also when the element has an interaction id.
        /// </summary>
        public InteractionAnalyticsEventDataCollector WithAlwaysIncludeButtonName(bool include)
        {
            alwaysIncludeButtonName = include;
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithElementType(string elementType)
        {
            DataCollector.WithParameterValue(BaseAnalyticsConstants.BaseInteractionAndViewParam.InteractionElementType, elementType);
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithTileElementType() => WithElementType(BaseAnalyticsConstants.AnalyticsComponentAnalyticValue.Tile);

        public InteractionAnalyticsEventDataCollector WithButtonElementType() => WithElementType("button");

        public InteractionAnalyticsEventDataCollector WithButtonStatus(string status)
        {
            DataCollector.WithParameterValue("button_status", status);
            return this;
        }

        public InteractionAnalyticsEventDataCollector WithAddressable(IAddressableViewAnalyticsData data, string path)
        {
            // A null data writes a null screen id and screen name; path is written as given.
            DataCollector.WithParameterValue("screen_id", data?.Id).WithParameterValue("screen_name", data?.AnalyticPath).WithParameterValue("path", path);
            return this;
        }

        /// <summary>
        /// Passes on the view's AnalyticPath data, so a null view gives null screen fields.
        /// </summary>
        public InteractionAnalyticsEventDataCollector WithAddressable(IAddressableAnalyticView view, string path) => WithAddressable(view?.AnalyticPath, path);

        public InteractionAnalyticsEventDataCollector WithParentAddressable(IAddressableAnalyticView parent)
        {
            // A null parent, or a parent without AnalyticPath, writes null parent fields.
            DataCollector.WithParameterValue("parent_screen_id", parent?.AnalyticPath?.Id).WithParameterValue("parent_screen_name", parent?.AnalyticPath?.AnalyticPath);
            return this;
        }

        public override Task SendAsync()
        {
            // The button name goes out only when it is set and is either forced or interaction_id
            // has no value. For example, with interaction_id set and
            // WithAlwaysIncludeButtonName(false), button_name is left out; without interaction_id
            // it is added.
            if (buttonName != null && (alwaysIncludeButtonName || !DataCollector.ContainsAndHasValue("interaction_id")))
            {
                DataCollector.WithParameterValue("button_name", buttonName);
            }
            // Sending is left to the base collector, once button_name is settled.
            return base.SendAsync();
        }
    }
}
