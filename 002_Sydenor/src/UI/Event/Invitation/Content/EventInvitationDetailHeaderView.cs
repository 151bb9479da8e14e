/*
 * Fills the header of an invitation detail page: title, description, a status line with the exact
 * start time beside it, a row of tags and a row of route and reward attributes. Populate rebuilds
 * all of these from the container data each time, clearing tags and attributes first so that
 * repeated calls don't duplicate them. AddTags picks the tags from the event's flags, and
 * LayoutChildren places the exact start time label to the right of the status text.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Event.Content;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Event.Invitation.Content
{
    public class EventInvitationDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<EventInvitationHeaderViewModel>>
    {
        private UILabel exactStartTimeLabel;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // Created inside MainBox in a muted color; LayoutChildren later positions it next to
            // topText.
            exactStartTimeLabel = LabelFactory.Design3.Create(MainBox, "exactStartTimeLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);
        }

        protected override void Populate()
        {
            var headerData = ContentContainer.Data;

            SetTitle(headerData.Title);
            SetSubtitle(headerData.Description);

            // The status line uses the synced start time, while the exact label below formats
            // StartTimeUtc directly.
            var syncedStartTime = EventTimeHelper.SyncStartTimeAsync(headerData.StartTimeUtc);
            SetTopText(EventTimeHelper.GetEventTimeStatusText(syncedStartTime, headerData.Status, headerData.Type));
            exactStartTimeLabel.Text = headerData.StartTimeUtc.ToSydenorFormattedDatetime();
            
            
            // Cleared before re-adding so a repeated Populate does not stack duplicate tags;
            // ClearAllAttributes does the same for attributes.
            ClearTags();
            AddTags();

            ClearAllAttributes();

            var formatter = new EventHeaderFormatter(headerData);
            
            AddAuthorSubtitleAttribute(headerData.CreatedBy);
            AddSubtitleAttribute(formatter.RouteName);

            AddAttribute(formatter.DistanceDetailed, true);
            AddAttribute(formatter.UpClimb, true);
            AddAttribute(formatter.RegisteredUsers, true);
            // Official events show coins exactly; others show an upper bound.
            AddAttribute(formatter.Coins.Style(headerData.IsOfficial ? ApiBaseFormatters.Coins.FormatStyle.Exact : ApiBaseFormatters.Coins.FormatStyle.LessOrEqual), true);
            AddAttribute(formatter.Experience, true);
            
            NeedsLayoutChildren = true;
        }

        private void AddTags()
        {
            // The invitation tag always comes first, and the rest follow in a fixed order: joined,
            // official, trainer type, no drafting, private, then event type.
            AddTag(null, I18n.Get("EventInvitationTileInvitationTag"), Colors.Design3.NonContextual.ElectricIndigo.Default);
            
            var headerData = ContentContainer.Data;
            
            if (headerData.IsUserRegistered)
            {
                AddJoinedTag();
            }
            
            if (headerData.IsOfficial)
            {
                AddOfficialTag();
            }

            // Exactly one trainer tag is added, either smart trainers only or all trainers.
            if (headerData.IsOnlySmartTrainers)
            {
                AddTag("Images/Design3/RouteDetail/icon-smart-trainer", I18n.Get("EventDetailHeaderSmartTrainersText"),
                       Colors.Design3.Background.Canvas);
            }
            else
            {
                AddTag("Images/Design3/RouteDetail/icon-bicycle-athletic", I18n.Get("EventDetailHeaderAllTrainersText"),
                       Colors.Design3.Background.Canvas);
            }

            // The no-drafting tag appears only when drafting is off, and nothing is shown when it
            // is on.
            if (!headerData.Drafting)
            {
                AddTag("Images/Design3/RouteDetail/icon-no-drafting", I18n.Get("EventDetailNoDraftingTag"), Colors.Design3.Background.Canvas);
            }

            if (!headerData.IsPublic)
            {
                AddPrivateTag();
            }

            // The last tag names the event type; any type other than Race is labelled as a group
            // ride.
            AddTag(null, I18n.Get(headerData.Type == Backend.Event.Model.EventType.Race ? "EventTileTypeRaceTag" : "EventTileTypeGroupRideTag"),
                   Colors.Design3.Background.Canvas);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            topText.TrimSize();
            exactStartTimeLabel.TrimSize();
            
            // Both labels are trimmed first so Right reflects the text width; if topText ends at x
            // = 300, the exact time starts at 316, top-aligned with it.
            exactStartTimeLabel.Left = topText.Right + 16f;
            exactStartTimeLabel.Top = topText.Top;
        }
    }
}
