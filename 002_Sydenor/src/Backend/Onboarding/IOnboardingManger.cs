/*
 * Records completion of two tutorials, dashboard and ride; neither call returns anything.
 */
namespace Sydenor.Backend.Onboarding
{
    public interface IOnboardingManger
    {
        void SaveDashboardTutorialCompleted();
        void SaveRideTutorialCompleted();
    }
}
