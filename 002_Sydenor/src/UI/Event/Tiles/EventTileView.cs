/*
 * Standard event tile that fills itself through the base class, then sets the detail link to the
 * event detail screen for the view model's event id.
 */
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Event.Tiles
{
    public class EventTileView : BaseEventTileView<EventTileContainer, EventTileViewModel>
    {
        public override void Set(EventTileContainer dataContainer, UnitSystem unitSystem)
        {
            base.Set(dataContainer, unitSystem);
            SetDetailPageAddress(new EventDetailScreenAddress(dataContainer.Data.EventId));
        }
    }
}
