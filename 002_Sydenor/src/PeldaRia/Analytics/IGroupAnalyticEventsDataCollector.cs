using System.Threading.Tasks;

namespace PeldaRia.Analytics
{
    /// <summary>
    /// Group multiple events to one, mainly for delayed events, eg training list
    /// </summary>
    public interface IGroupAnalyticEventsDataCollector
    {
        /// <summary>
        /// Adds a named event to the group and returns its collector for filling.
        /// </summary>
        IAnalyticEventDataCollector AddEvent(string name);

        IAnalyticEventDataCollector this[string name] { get; }

        /// <summary>
        /// Sends every grouped event.
        /// </summary>
        Task SendAllAsync();
    }
}
