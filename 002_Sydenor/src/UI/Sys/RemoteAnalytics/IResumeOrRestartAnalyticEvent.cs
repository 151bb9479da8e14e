/*
 * An analytic event for a resume, restart or timeout choice. WithUserChoice sets the choice and
 * returns the event, and SendAsync sends it.
 */
using System.Threading.Tasks;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public interface IResumeOrRestartAnalyticEvent
    {
        enum ResumeOrRestartChoice
        {
            Resume,
            FromStart,
            Timeout
        }

        IResumeOrRestartAnalyticEvent WithUserChoice(ResumeOrRestartChoice resumeOrRestartChoice);

        Task SendAsync();
    }
}
