using System.Linq;
using Sydenor.UI.Training.AR;

namespace Sydenor.Backend.Training.Physics
{
    public partial class DraftingController
    {
        /// <summary>
        /// Reads the riders' places from the AR scene, where they ride in lanes.
        /// </summary>
        public void Update(double slope, double speed, TrainingARController arController)
        {
            var objects = arController.RiderObjects;
            if (!objects.TryGetValue(MainRiderId, out var main))
            {
                Reset();
                return;
            }

            Update(slope, speed, objects.Select(pair => (pair.Key, (double)(pair.Value.RouteDistance - main.RouteDistance), (double)(pair.Value.Lane - main.Lane))));
        }
    }
}
