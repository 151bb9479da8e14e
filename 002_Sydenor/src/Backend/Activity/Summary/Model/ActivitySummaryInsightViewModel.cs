/*
 * Holds one summary insight card with its title, icon and colour, plus up to two labelled values.
 * Each value is reported as present only when both the value and its label are non-empty.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryInsightViewModel
    {
        public string Title { get; }
        public string Icon { get; }
        public string Color { get; }
        public string PrimaryValueTitle { get; }
        public string PrimaryValue { get; }
        public string SecondaryValueTitle { get; }
        public string SecondaryValue { get; }

        /// <summary>
        /// Only the title, icon and colour are required. A card with no values, such as the
        /// group-ride leader card, relies on the null defaults.
        /// </summary>
        public ActivitySummaryInsightViewModel(string title,
                                               string icon,
                                               string color,
                                               string primaryValueTitle = null,
                                               string primaryValue = null,
                                               string secondaryValueTitle = null,
                                               string secondaryValue = null)
        {
            Title = title;
            Icon = icon;
            Color = color;
            PrimaryValueTitle = primaryValueTitle;
            PrimaryValue = primaryValue;
            SecondaryValueTitle = secondaryValueTitle;
            SecondaryValue = secondaryValue;
        }

        /// <summary>
        /// A value with no label counts as absent, and so does a label with no value.
        /// </summary>
        public bool HasPrimaryValue()
        {
            return !PrimaryValue.IsNullOrEmpty() && !PrimaryValueTitle.IsNullOrEmpty();
        }

        public bool HasSecondaryValue()
        {
            return !SecondaryValue.IsNullOrEmpty() && !SecondaryValueTitle.IsNullOrEmpty();
        }
    }
}
