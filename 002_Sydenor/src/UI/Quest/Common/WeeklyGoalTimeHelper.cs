/*
 * Builds the localized "ends in" text for a weekly goal from the abbreviated time left between now
 * in UTC and the given deadline.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Formatting;

namespace Sydenor.UI.Quest.Common
{
    public static class WeeklyGoalTimeHelper
    {
        public static string GetWeeklyGoalEndText(DateTime validTo)
        {
            return I18n.Get("WeeklyGoalsEndsInLabel", TimeTextHelper.Abbreviate(validTo - DateTime.UtcNow));
        }
    }
}
