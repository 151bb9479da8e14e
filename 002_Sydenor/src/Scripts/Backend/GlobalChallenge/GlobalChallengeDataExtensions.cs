/*
 * Interprets a global challenge's stage list together with the user's own per-stage records, which
 * are matched by stage Id. The first stage in Active state counts as the current one, and the
 * helpers that depend on it return false or 0 when no stage is active.
 */
using System;
using System.Linq;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Scripts.Backend.GlobalChallenge
{
    public static class GlobalChallengeDataExtensions
    {
        public static bool HasUserCompletedPreviousStage(this GlobalChallengeData data)
        {
            var currentStage = data.GetCurrentStage();

            if (currentStage == null)
            {
                return false;
            }

            var index = data.Stages.IndexOf(currentStage);
            
            // An active first stage has no predecessor, so the check passes.
            if (index == 0)
            {
                return true;
            }

            var previousStage = data.Stages[index - 1];

            // Example: stages A, B, C with B active gives index 1, so A's Id is looked up in the
            // user's stages. A missing record, or one not completed, yields false.
            var userPreviousStage = data.UserData.Stages.FirstOrDefault(s => s.Id == previousStage.Id);
            
            return userPreviousStage is { Completed: true };
        }
        
        public static double GetCurrentStageContributedMeters(this GlobalChallengeData data)
        {
            var activeStage = data.GetCurrentStage();

            if (activeStage == null)
            {
                return 0;
            }

            return data.UserData.Stages.FirstOrDefault(stage => stage.Id == activeStage.Id)?.Meters ?? 0;
        }
        
        public static GlobalChallengeStageData GetCurrentStage(this GlobalChallengeData data)
        {
            return data.Stages.FirstOrDefault(s => s.State == GlobalChallengeStageState.Active);
        }
        
        public static int GetCurrentStageIndex(this GlobalChallengeData data)
        {
            return data.Stages.IndexOf(data.GetCurrentStage());
        }
        
        public static bool IsFinished(this GlobalChallengeData data)
        {
            // All returns true on an empty list, so a challenge with no stages counts as finished,
            // and ShouldShowTile then depends only on Joined.
            return data.Stages.All(s => s.State == GlobalChallengeStageState.Completed);
        }
     
        public static bool ShouldShowTile(this GlobalChallengeData data)
        {
            return !data.IsFinished() || data.UserData.Joined;
        }
    }
}
