/*
 * Invitation variant of the event tile: it reuses the base population, then points the detail link
 * at the invitation's own id instead of the event id, and appends an invitation tag after the base
 * tags.
 */
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation.Content;
using Sydenor.Backend.Event.Invitation.Content.Container;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Event.Tiles
{
    public class EventInvitationTileView : BaseEventTileView<EventInvitationTileContainer, EventInvitationTileViewModel>
    {
        public override void Set(EventInvitationTileContainer dataContainer, UnitSystem unitSystem)
        {
            base.Set(dataContainer, unitSystem);
            SetDetailPageAddress(new EventInvitationDetailScreenAddress(dataContainer.Data.Id));
        }
        
        protected override void AddTags()
        {
            base.AddTags();

            // Text-only tag on an indigo background, added after every base tag.
            AddTag(null, I18n.Get("EventInvitationTileInvitationTag"),
                backgroundColor: Colors.Design3.NonContextual.ElectricIndigo.Default,
                textColor: Colors.Design3.Text.Default);
        }
    }
}
