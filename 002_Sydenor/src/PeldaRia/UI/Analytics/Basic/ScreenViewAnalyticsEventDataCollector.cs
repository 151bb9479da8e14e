/*
 * Builds the screen_view event through chained calls, each writing one parameter into
 * DataCollector and returning the collector, so calls can chain before sending.
 */
using System;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;

namespace PeldaRia.UI.Analytics.Basic
{
    /// <summary>
    /// The event of a screen or view being shown.
    /// </summary>
    public class ScreenViewAnalyticsEventDataCollector : BaseGenericAnalyticsEventDataCollector
    {
        public override string EventName => "screen_view";

        public ScreenViewAnalyticsEventDataCollector WithName(string name)
        {
            DataCollector.WithParameterValue("screen_name", name);
            return this;
        }

        public ScreenViewAnalyticsEventDataCollector WithId(Guid? id)
        {
            // The nullable id is written as is, so a null id writes a null screen_id.
            DataCollector.WithParameterValue("screen_id", id);
            return this;
        }

        public ScreenViewAnalyticsEventDataCollector WithType(AnalyticsComponentType type)
        {
            // The enum name is lower-cased, e.g. a member named FooBar becomes "foobar".
            DataCollector.WithParameterValue("screen_type", type.ToString().ToLowerInvariant());
            return this;
        }

        public ScreenViewAnalyticsEventDataCollector WithParentScreenId(Guid? id)
        {
            DataCollector.WithParameterValue("parent_screen_id", id);
            return this;
        }

        public ScreenViewAnalyticsEventDataCollector WithParentScreenPath(string path)
        {
            DataCollector.WithParameterValue("parent_screen_name", path);
            return this;
        }

        /// <summary>
        /// The row of a component within a grid or list.
        /// </summary>
        public ScreenViewAnalyticsEventDataCollector WithRowIndex(int rowIndex)
        {
            // Indices are written as given; nothing here checks their range.
            DataCollector.WithParameterValue(BaseAnalyticsConstants.BaseInteractionAndViewParam.ComponentRowIndex, rowIndex);
            return this;
        }

        public ScreenViewAnalyticsEventDataCollector WithColumnIndex(int columnIndex)
        {
            DataCollector.WithParameterValue(BaseAnalyticsConstants.BaseInteractionAndViewParam.ComponentColumnIndex, columnIndex);
            return this;
        }
    }
}
