/*
 * Helpers that read the user's position and progress in the current stage, which is the first
 * stage whose state is Active. When no stage is Active they return neutral values: false, 0
 * meters, or index -1. Challenge stages and user stages are matched by Id.
 */
using System.Linq;

namespace Sydenor.Backend.GlobalChallenge
{
    using Model;

    public static class GlobalChallengeDataExtensions
    {
        public static bool HasUserCompletedPreviousStage(this GlobalChallengeData data)
        {
            var active = data.GetCurrentStage();
            
            if (active == null)
            {
                return false;
            }

            var stageIndex = data.Stages.IndexOf(active);

            if (stageIndex == 0)
            {
                // The first stage has no earlier stage, so it counts as completed.
                return true;
            }
            
            var previousStage = data.Stages[stageIndex - 1];
            
            var userStatePreviousStage = data.UserData.Stages
                .FirstOrDefault(s => s.Id == previousStage.Id);

            // False when the user has no entry for the previous stage.
            return userStatePreviousStage?.Completed ?? false;
        }
        
        public static double GetCurrentStageContributedMeters(this GlobalChallengeData data)
        {
            var activeStage = data.GetCurrentStage();
            
            if (activeStage == null)
            {
                return 0;
            }
            
            var userActiveStage = data.UserData.Stages
                .FirstOrDefault(s => s.Id == activeStage.Id);

            // Zero when the user has no entry for the active stage.
            return userActiveStage?.Meters ?? 0;
        }

        private static GlobalChallengeStageData GetCurrentStage(this GlobalChallengeData data)
        {
            // Picks only the first Active stage; returns null when none is Active.
            return data.Stages
                .FirstOrDefault(s => s.State == GlobalChallengeStageState.Active);
        }

        public static int GetCurrentStageIndex(this GlobalChallengeData data)
        {
            // With no Active stage, IndexOf receives null; the converted list holds no null
            // entries, so the result is -1.
            return data.Stages.IndexOf(data.GetCurrentStage());
        }
    }
}
