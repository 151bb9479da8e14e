namespace Sydenor.UI.Event.Content
{
    /// <summary>
    /// The main button of the event detail page.
    /// </summary>
    public enum EventDetailButtonState
    {
        Loading,
        Register,
        Unregister,
        EnterLobby,
        EnterEvent,
        Hidden,
        CannotJoin
    }

    public static class EventDetailButtonStateExtensions
    {
        /// <summary>
        /// The same values the other event buttons send for the same actions.
        /// </summary>
        public static string ToAnalyticValue(this EventDetailButtonState state)
        {
            return state switch
            {
                EventDetailButtonState.Register => "register",
                EventDetailButtonState.Unregister => "unregister",
                EventDetailButtonState.EnterLobby => "lobby",
                EventDetailButtonState.EnterEvent => "event",
                _ => state.ToString().ToLower()
            };
        }
    }
}
