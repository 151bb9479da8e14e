/*
 * The out modifier makes the type covariant, so an IRealRiderTraining of a derived rider type can
 * be used where one of IRealRider is expected.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public interface IRealRiderTraining<out TRealRider> : ITraining
        where TRealRider : IRealRider
    {
        TRealRider MainRider { get; }
    }
}
