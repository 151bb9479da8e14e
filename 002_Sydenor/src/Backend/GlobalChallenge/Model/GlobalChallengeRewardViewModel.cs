/*
 * Describes a reward to present: a logo, title and message, optional coin and experience amounts,
 * a badge, and a list of parts that each have a title, icon and category.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeRewardViewModel
    {
        public string LogoUrl { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// These are nullable so a reward can leave coins or experience unset, which is distinct
        /// from zero.
        /// </summary>
        public int? Coins { get; set; }
        public int? Experience { get; set; }
        public string BadgeUrl { get; set; }
        public List<GlobalChallengeRewardPartViewModel> Parts { get; set; } = new();
    }

    public class GlobalChallengeRewardPartViewModel
    {
        public string PartTitle { get; set; }
        public string PartIconUrl { get; set; }
        public string PartIconPath { get; set; }
        public string PartCategory { get; set; }
    }
}
