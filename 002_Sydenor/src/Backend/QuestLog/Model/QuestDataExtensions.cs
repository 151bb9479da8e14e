using System.Linq;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.QuestLog.Model
{
    public static class QuestDataExtensions
    {
        public static int GetCompletedGoals(this QuestData quest) => quest.Goals?.Count(g => g.IsComplete) ?? 0;

        /// <summary>
        /// A quest is complete once it has goals and all of them are complete.
        /// </summary>
        public static bool IsComplete(this QuestData quest) => quest.Goals?.Count > 0 && quest.GetCompletedGoals() == quest.Goals.Count;

        /// <summary>
        /// The link of the first goal still open, where the call to action leads; null when none
        /// has one.
        /// </summary>
        public static string GetCtaDeepLink(this QuestData quest) =>
            quest.Goals?.FirstOrDefault(g => !g.IsComplete && !string.IsNullOrEmpty(g.DeepLinkUrl))?.DeepLinkUrl;

        public static string GetCtaButtonText(this QuestData quest) => I18n.Get("WeeklyGoalsStartDefault");
    }
}
