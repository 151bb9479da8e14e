/*
 * Records which choice the user made in the continue-or-restart dialog as a
 * "continue_or_restart_dialog" analytics event, then sends it. WithUserChoice returns this, so it
 * chains into SendAsync.
 */
using PeldaRia.Analytics;
using System.Threading.Tasks;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public class ResumeOrRestartAnalyticEvent : IResumeOrRestartAnalyticEvent
    {
        private readonly IAnalyticEventDataCollector eventDataCollector;
        
        public ResumeOrRestartAnalyticEvent(IAnalyticEventManager analyticEventManager)
        {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("continue_or_restart_dialog");

        }

        public IResumeOrRestartAnalyticEvent WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice resumeOrRestartChoice)
        {
            // The choice is sent twice: once as its numeric value, and once through format "G" as
            // its member name (or as the number when the value has no named member).
            eventDataCollector
                .WithParameterValue("user_choice_id", (int)resumeOrRestartChoice)
                .WithParameterValue("user_choice_name", resumeOrRestartChoice.ToString("G"));
            
            return this;
        }

        public async Task SendAsync()
        {
            await eventDataCollector.SendAsync();
        }
    }
}
