/*
 * Carries what a route activity completion report needs: the training, video availability,
 * connection limitation status, power-available ratio, and drafting and tutorial flags.
 */
using ArApp.Bff.Model.Response.Training;
using MPCommon.Messages;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Analytics;

namespace Sydenor.Backend.Training.Analytics
{
    public interface IRouteActivityAnalyticsData
    {
        RouteTraining Training { get; }
        bool VideoAvailable { get; }
        ConnectionLimitationStatus ConnectionLimitation { get; }
        double GetPowerAvailableRatio();

        bool DraftingEnabled { get; }

        bool TutorialMode { get; }
    }
}
