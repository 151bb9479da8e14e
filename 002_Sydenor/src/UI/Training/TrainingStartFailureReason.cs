/*
 * Reasons a training start can fail, grouped by source: event, workout, route, subscription, AR
 * data, avatar and time synchronization. The values are implicit and run from Unknown at 0 to
 * TimeSynchronizationFailed at 26, so EventFetchServiceError is 2. Inserting a member shifts every
 * number after it.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingStartFailureReason
    {
        Unknown,

        // event related
        EventFetchNetworkError,
        EventFetchServiceError,
        EventRegistrationsClosed,
        EventNotEnterable,
        EventNotWatchable,
        EventOnlySmartTrainersAllowed,
        EventBikeToggleNetworkError,
        EventBikeToggleServiceError,

        // workout
        WorkoutFetchNetworkError,
        WorkoutFetchServiceError,

        // route
        RouteFetchNetworkError,
        RouteFetchServiceError,
        RouteConsistencyCheck,

        // subscription
        SubscriptionFetchNetworkError,
        SubscriptionFetchServiceError,
        SubscriptionDeviceNotAllowed,
        SubscriptionExpired,
        SubscriptionReverseTrialNotValidActivity,
        SubscriptionReverseTrialNoMetersAvailable,

        // ar
        ARDataFetchNetworkError,
        ARDataFetchServiceError,
        /// <summary>
        /// The AR and avatar groups each add a GeneralError beside the network and service pair
        /// that the other fetch groups have.
        /// </summary>
        ARDataFetchGeneralError,

        // avatar
        AvatarFetchNetworkError,
        AvatarFetchServiceError,
        AvatarFetchGeneralError,

        // precise training time
        TimeSynchronizationFailed
    }
}
