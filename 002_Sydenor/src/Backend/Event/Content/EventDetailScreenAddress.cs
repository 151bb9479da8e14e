/*
 * Describes the address of the event detail screen, carrying the event id both as a property and
 * as the "event-id" address parameter.
 */
using JetBrains.Annotations;
using Sydenor.Backend.ContentProvider;


namespace Sydenor.Backend.Event.Content
{
    public class EventDetailScreenAddress : BaseScreenAddress
    {
        public const string EventIdParamName = "event-id";

        [NotNull] public string EventId { get; }

        /// <summary>
        /// Matches the screen type without any event id.
        /// </summary>
        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.EventDetailScreen);


        public EventDetailScreenAddress([NotNull] string eventId)
            : base(
                  ScreenType.EventDetailScreen,
                  AddressParameters.Builder()
                                   .Add(EventIdParamName, eventId)
                                   .Build()
              )
        {
            this.EventId = eventId;
        }
    }
}
