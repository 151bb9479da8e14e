/*
 * Race event detail with no fields beyond EventDetail.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Event.Model {
    public class EventRaceDetail : EventDetail {
        public EventRaceDetail(EventDetailContractData container) : base(container) {
        }
    }
}
