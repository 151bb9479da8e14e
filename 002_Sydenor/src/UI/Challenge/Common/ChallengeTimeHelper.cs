using System;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Formatting;

namespace Sydenor.UI.Challenge.Common
{
    /// <summary>
    /// Builds "starts in", "ends in" and "ended" texts from challenge dates, checked in that order.
    /// </summary>
    public static class ChallengeTimeHelper
    {
        /// <summary>
        /// Text for Account profile view (divisions types challenge), as well: Smart Scheduler, Challenge list (columns, grid)
        /// </summary>
        public static string GetGlobalChallengeTimeStatusText(GlobalChallengeHeaderViewModel globalChallenge)
        {
            var now = DateTime.UtcNow;
            var endsIn = globalChallenge.EndDate - now;
            var startsIn = globalChallenge.StartDate - now;
            // Dates are converted to UTC before comparison; the spans above use the raw dates, so
            // they assume the dates are already UTC.
            var isStarting = globalChallenge.StartDate.ToUniversalTime() > now;
            
            return isStarting
                ? I18n.Get("ChallengeTileViewChallengeStartsInLabel", TimeTextHelper.Abbreviate(startsIn))
                : globalChallenge.EndDate.ToUniversalTime() > now
                    ? I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(endsIn))
                    : I18n.Get("ChallengeTileViewChallengeEndedLabel");
        }

        /// <summary>
        /// Text for Account profile view (divisions types challenge), as well: Smart Scheduler, Challenge list (columns, grid)
        /// </summary>
        public static string GetGlobalChallengeExactTimeText(GlobalChallengeHeaderViewModel challenge)
        {
            var now = DateTimeUtils.Now;
            var isStarting = challenge.StartDate.ToUniversalTime() > now;
            // Shows the start date before the challenge begins, the end date while it runs, and an
            // empty string once it has ended.
            var result = isStarting
                ? DateTimeUtils.ToSydenorFormattedDatetime(challenge.StartDate.ToUniversalTime())
                : challenge.EndDate.ToUniversalTime() > now
                    ? DateTimeUtils.ToSydenorFormattedDatetime(challenge.EndDate.ToUniversalTime())
                    : string.Empty;

            return result;
        }
        
        /// <summary>
        /// Challenge time status text helper used by all challenge card types. Handles cases when challenge is ended or in progress.
        /// </summary>
        public static string GetChallengeTimeStatusText(ChallengeItem challenge, bool onDetail = false)
        {
            var now = DateTime.UtcNow;
            // Unlike the global variant, these dates are compared as stored, without conversion to
            // UTC.
            if (challenge.DateFrom > now)
            {
                // The detail page shows a generic tag rather than a countdown for challenges not
                // yet started.
                return !onDetail
                    ? I18n.Get("ChallengeTileViewChallengeStartsInLabel", TimeTextHelper.Abbreviate(challenge.DateFrom - now))
                    : I18n.Get("ComingSoonTag");
            }

            return challenge.DateTo > now
                ? I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(challenge.DateTo - now))
                : I18n.Get("ChallengeTileViewChallengeEndedLabel");
        }
        
        /// <summary>
        /// Exact time text helper used by all challenge card types. Handles cases when challenge is ended or in progress.
        /// </summary>
        public static string GetChallengeExactTimeText(ChallengeItem challenge)
        {
            var now = DateTimeUtils.Now;
            return challenge.DateFrom > now
                ? DateTimeUtils.ToSydenorFormattedDatetime(challenge.DateFrom)
                : challenge.DateTo > now
                    ? DateTimeUtils.ToSydenorFormattedDatetime(challenge.DateTo)
                    : string.Empty;
        }

        /// <summary>
        /// Returns text for trial challenge card that displays remaining time until expiration date.
        /// </summary>
        public static string GetTrialChallengeTimeStatusText(TimeSpan expiresIn)
        {
            // A negative span is passed on unchanged; its formatting is left to the abbreviation
            // helper.
            return I18n.Get("ChallengeTileViewChallengeEndsInLabel", TimeTextHelper.Abbreviate(expiresIn));
        }
    }
}
