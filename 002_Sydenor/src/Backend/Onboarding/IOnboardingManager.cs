/*
 * Synchronous void calls that each record one tutorial as completed.
 */
namespace Sydenor.Backend.Onboarding
{
    public interface IOnboardingManager
    {
        void SaveDashboardTutorialCompleted();
        void SaveRideTutorialCompleted();
    }
}
