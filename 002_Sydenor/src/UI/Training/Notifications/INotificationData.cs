namespace Sydenor.UI.Training.Notifications
{
    /// <summary>
    /// Content of a ride notification; the view is picked by the data's type.
    /// </summary>
    public interface INotificationData
    {
        /// <summary>
        /// Seconds on screen; below one the default time applies.
        /// </summary>
        float ShowTime { get; }
    }
}
