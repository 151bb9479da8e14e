/*
 * Fills an event detail header from the container's view model. Populate sets the title and
 * description, a status line built from the start time, status and type, and an exact start-time
 * label. It then clears and rebuilds the tags and attributes, so it can run repeatedly without
 * duplicating rows. LayoutChildren places the exact start time just right of the status text on
 * the same top line.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Event.Content
{
    public class EventDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<EventHeaderViewModel>>
    {
        /// <summary>
        /// Created on MainBox in Initialize; LayoutChildren positions it beside topText.
        /// </summary>
        private UILabel exactStartTimeLabel;

        protected override void Initialize()
        {
            base.Initialize();
            exactStartTimeLabel = LabelFactory.Design3.Create(MainBox, nameof(exactStartTimeLabel), LabelStyles.Text24, Colors.Design3.Text.Muted);
        }

        protected override void Populate()
        {
            var viewModel = ContentContainer.Data;

            SetTitle(viewModel.Title);
            SetSubtitle(viewModel.Description);

            var startTimeInMyTimeZone = EventTimeHelper.SyncStartTimeAsync(viewModel.StartTimeUtc);
            // The helper's result for the UTC start time feeds the status text together with the
            // event's status and type.
            var statusAndType = EventTimeHelper.GetEventTimeStatusText(startTimeInMyTimeZone, viewModel.Status, viewModel.Type);
            SetTopText(statusAndType);
            // This label formats StartTimeUtc directly rather than the value returned by the
            // helper above.
            exactStartTimeLabel.Text = viewModel.StartTimeUtc.ToSydenorFormattedDatetime();

            // Clearing first keeps a repeated Populate from stacking duplicate tags and
            // attributes.
            ClearTags();
            AddTags();

            ClearAllAttributes();

            var headerFormatter = new EventHeaderFormatter(viewModel);

            // Attribute order here is the order shown: author, route name, distance, climb,
            // registered users, coins, experience.
            AddAuthorSubtitleAttribute(viewModel.CreatedBy);

            AddSubtitleAttribute(headerFormatter.RouteName);
            AddAttribute(headerFormatter.DistanceDetailed);
            AddAttribute(headerFormatter.UpClimb);
            AddAttribute(headerFormatter.RegisteredUsers);
            // Coins are exact for official events and an upper bound for all others, as in the UI
            // Toolkit event header.
            AddAttribute(headerFormatter.Coins
                             .Style(viewModel.IsOfficial
                                        ? Coins.FormatStyle.Exact
                                        : Coins.FormatStyle.LessOrEqual));
            AddAttribute(headerFormatter.Experience);

            // The new tags and attributes change the header's contents, so a layout pass is
            // requested.
            NeedsLayoutChildren = true;
        }

        private void AddTags()
        {
            var eventModel = ContentContainer.Data;

            // Tags appear in this order: joined, official, trainer type, no drafting, private,
            // event type.
            if (eventModel.IsUserRegistered) AddJoinedTag();

            if (eventModel.IsOfficial) AddOfficialTag();

            // Exactly one of the two trainer tags is added to every event.
            if (eventModel.IsOnlySmartTrainers)
                AddTag(
                    "Images/Design3/RouteDetail/icon-smart-trainer",
                    I18n.Get("EventDetailHeaderSmartTrainersText"),
                    Colors.Design3.Background.Canvas);
            else
                AddTag(
                    "Images/Design3/RouteDetail/icon-bicycle-athletic",
                    I18n.Get("EventDetailHeaderAllTrainersText"),
                    Colors.Design3.Background.Canvas);

            if (!eventModel.Drafting) AddTag("Images/Design3/RouteDetail/icon-no-drafting", I18n.Get("EventDetailNoDraftingTag"), Colors.Design3.Background.Canvas);

            if (!eventModel.IsPublic) AddPrivateTag();

            // Any type other than Race gets the group ride tag.
            AddTag(null, I18n.Get(eventModel.Type == EventType.Race ? "EventTileTypeRaceTag" : "EventTileTypeGroupRideTag"), Colors.Design3.Background.Canvas);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both labels are trimmed before positioning so Right reflects the text width.
            // Example: if topText ends at x 300, the start-time label starts at x 316.
            topText.TrimSize();
            exactStartTimeLabel.TrimSize();

            exactStartTimeLabel.Left = topText.Right + 16f;
            exactStartTimeLabel.Top = topText.Top;
        }
    }
}
