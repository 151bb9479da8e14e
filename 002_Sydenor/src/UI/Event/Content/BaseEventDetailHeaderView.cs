/*
 * Fills a detail page header from an event view model. Populate sets the title, the subtitle and a
 * status line, writes the exact start time into an extra label, rebuilds the tags and attributes
 * from scratch, and then asks for layout. Subclasses can override AddTags to change the tag set.
 * LayoutChildren puts the start time label just right of the status text on the same line.
 */
using Sydenor.Backend.Translation;
using System;
using PeldaRia.UI;
using Sydenor.Backend.Event.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Event.Content
{
    /// <summary>
    /// Because T is limited to EventDetailViewModel, ContentContainer.Data exposes the event fields
    /// that Populate and AddTags read.
    /// </summary>
    public class BaseEventDetailHeaderView<T> : DetailHeaderView<DetailPageHeaderContainer<T>> where T : EventDetailViewModel
    {
        UILabel exactStartTimeLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // The label is created inside MainBox and placed in LayoutChildren relative to
            // topText.
            exactStartTimeLabel = LabelFactory.Design3.Create(MainBox, "exactStartTimeLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);
        }

        protected override void Populate()
        {
            var data = ContentContainer.Data;
            SetTitle(data.Title);
            SetSubtitle(data.Description);
            SetTopText(EventTimeHelper.GetEventTimeStatusText(data.StartDateTime, data.Status, data.Type));

            exactStartTimeLabel.Text = DateTimeUtils.ToSydenorFormattedDatetime(data.StartDateTime);

            // Clearing before adding keeps repeated Populate calls from piling up duplicate tags
            // and attributes.
            ClearTags();
            AddTags();

            ClearAllAttributes();
            // One formatter built from the data supplies the route, author, distance, climb,
            // registrations and coins entries that follow.
            var f = new EventFormatter(data);
            AddSubtitleAttribute(f.RouteName);
            AddSubtitleAttribute(f.ByAuthor);
            AddAttribute(f.DistanceDetailed, true);
            AddAttribute(f.UpClimb, true);
            AddAttribute(f.RegisteredUsers, true);
            // Coins are exact for official events and an upper bound for all others.
            AddAttribute(f.Coins.Style(data.IsSydenorOfficial ? Coins.FormatStyle.Exact : Coins.FormatStyle.LessOrEqual), true);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Tags are added in this order: joined, official, the trainer requirement, no drafting,
        /// private and then the event type. Exactly one of the two trainer tags is always added,
        /// and the type tag, race or group ride, is always added last with no icon.
        /// </summary>
        protected virtual void AddTags()
        {
            var data = ContentContainer.Data;

            if (data.IsRegistered)
            {
                AddJoinedTag();
            }

            if(data.IsSydenorOfficial)
            {
                AddTag("Images/Design3/RouteDetail/icon-official", I18n.Get("EventDetailOfficialTag"), Colors.Design3.Background.Canvas, Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.JonquilYellow.Default);
            }
            if (data.IsOnlySmartTrainers)
            {
                AddTag("Images/Design3/RouteDetail/icon-smart-trainer", I18n.Get("EventDetailHeaderSmartTrainersText"), Colors.Design3.Background.Canvas);
            }
            else
            {
                AddTag("Images/Design3/RouteDetail/icon-bicycle-athletic", I18n.Get("EventDetailHeaderAllTrainersText"), Colors.Design3.Background.Canvas);
            }
            if (!data.Drafting)
            {
                AddTag("Images/Design3/RouteDetail/icon-no-drafting", I18n.Get("EventDetailNoDraftingTag"), Colors.Design3.Background.Canvas);
            }
            if (!data.IsPublic)
            {
                AddTag("Images/Design3/RouteDetail/icon-lock", I18n.Get("EventDetailHeaderPrivateTitle"), Colors.Design3.Background.Canvas);
            }

            AddTag(null, I18n.Get(data.Type == EventType.Race ? "EventTileTypeRaceTag" : "EventTileTypeGroupRideTag"), Colors.Design3.Background.Canvas);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // topText is trimmed first so that its Right is current before the start time label is
            // placed 16 past it.
            topText.TrimSize();

            exactStartTimeLabel.TrimSize();
            exactStartTimeLabel.Left = topText.Right + 16;
            exactStartTimeLabel.Top = topText.Top;
        }
    }
}
