/*
 * Fills an event tile from an EventTileViewModel: an upper-cased title, a thumbnail, a start-time
 * status subtitle, a row of tags, a row of value attributes, a route profile and a caption tag.
 * Both constructors find the named child elements first and call Set only when data is passed, so
 * Set can also be called later on a bare tile. Set clears the registered update functions before
 * filling anything. Invitation view models get an extra tag and a click that opens the invitation
 * detail screen; every other event opens the event detail screen.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation.Content;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Event.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class EventTile : Tile
    {
        readonly Label titleLabel;
        readonly Label subtitleLabel;
        readonly RouteProfile routeProfile;
        readonly RemoteImage image;

        /// <summary>
        /// Clones the template for the given size and passes it to the root-based constructor.
        /// </summary>
        public EventTile(TileSizeType sizeType, EventTileViewModel data = null) : this(UitkTileAssets.GetEventTile(sizeType).CloneTree(), data)
        {
        }

        public EventTile(VisualElement root, EventTileViewModel data = null) : base(root)
        {
            // These names must match elements in the cloned template.
            titleLabel = root.AssertQ<Label>("TitleLabel");
            subtitleLabel = root.AssertQ<Label>("SubtitleLabel");
            routeProfile = root.AssertQ<RouteProfile>("RouteProfile");
            image = root.AssertQ<RemoteImage>("Image");

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(EventTileViewModel data)
        {
            ClearRegisteredUpdateFuncs();

            titleLabel.text = data.Title.ToUpper();

            image.Url = data.Thumbnail;
            // The start time goes through this helper before it is combined with the event's
            // status and type to build the subtitle text.
            var startTime = EventTimeHelper.SyncStartTimeAsync(data.StartDateTime);
            subtitleLabel.text = EventTimeHelper.GetEventTimeStatusText(startTime, data.Status, data.Type);
            
            AddTags(data);
            AddAttributes(data);

            // AscendedMeters is truncated to int here, as it is for the climb attribute.
            routeProfile.SetData(data.SimplifiedGeometryPoints, (int) data.AscendedMeters);

            SetCaptionTag(data.CaptionTag);

            // The subtype check decides where a click goes: an invitation opens its own detail
            // screen by invitation Id, and any other event opens by EventId.
            if (data is EventInvitationTileViewModel invitationData)
            {
                ClickAction = () =>
                {
                    Screens.Push(new EventInvitationDetailScreenAddress(invitationData.Id));
                };
            }
            else
            {
                ClickAction = () =>
                {
                    Screens.Push(new EventDetailScreenAddress(data.EventId));
                };
            }

            // This runs last, after this call has added all tags and attributes.
            Root.DeactivateChildrenPicking();
        }

        void AddTags(EventTileViewModel data)
        {
            tags.SetDisplay(true);

            // Only races and group rides get a text tag; any other type gets none.
            var typeText = data.Type switch
            {
                EventType.Race => I18n.Get("EventTileTypeRaceTag"),
                EventType.GroupRide => I18n.Get("EventTileTypeGroupRideTag"),
                _ => null
            };

            if (typeText != null)
            {
                AddTag(typeText, Design3.Background.Canvas);
            }

            // Private events and events without drafting each add an icon-only tag.
            if (!data.IsPublic)
            {
                AddTag(null, Design3.Background.Canvas, null, "Images/Design3/Tiles/icon-lock");
            }

            if (!data.Drafting)
            {
                AddTag(null, Design3.Background.Canvas, null, "Images/Design3/Tiles/icon-no-drafting");
            }
            
            // typeText is reused to hold an icon path, so one of the two icons is always added:
            // the smart-trainer icon when only smart trainers are allowed, and the bicycle icon
            // otherwise.
            typeText = data.IsOnlySmartTrainers ? "Images/Design3/Tiles/icon-smart-trainer" : "Images/Design3/Tiles/icon-bicycle-athletic";
            
            AddTag(null, Design3.Background.Canvas, null, typeText);
            
            // Official events get a yellow icon tag with a dark icon tint.
            if (data.IsSydenorOfficial)
            {
                AddTag(null, Design3.NonContextual.JonquilYellow.Default, null, 
                    "Images/Design3/Tiles/icon-tag-official", Design3.NonContextual.DarkInkBlue.Default);
            }
            
            // Registered users see a "joined" tag with a checkmark, in dark text on a eucalyptus
            // background.
            if (data.IsRegistered)
            {
                AddTag(I18n.Get("JoinedTag"), Design3.NonContextual.Eucalyptus.Default, Design3.NonContextual.DarkInkBlue.Default,
                    "Images/Design3/Tiles/icon-tag-checkmark", Design3.NonContextual.DarkInkBlue.Default);
            }

            if (data is EventInvitationTileViewModel)
            {
                AddTag(I18n.Get("EventInvitationTileInvitationTag"), Design3.NonContextual.ElectricIndigo.Default);
            }
        }

        void AddAttributes(EventTileViewModel data)
        {
            AddAttribute(new Distance(data.DistanceMeters).GetFormattedValue(), "Images/Design3/Tiles/icon-distance");
            AddAttribute(new Climb((int) data.AscendedMeters).GetFormattedValue(), "Images/Design3/Tiles/icon-elevation");

            // With a capacity, the text is "registered/capacity", for example 12 and 50 give
            // "12/50". With a capacity of 0 or less it is the count alone, "12".
            var subValue = data.Capacity > 0 ? $"{data.RegisteredCount}/{data.Capacity}" : data.RegisteredCount.ToString();
            AddAttribute(new RegisteredUsers(subValue).GetFormattedValue(), "Images/Design3/ValueIcons/icon-user-check");

            // Coins appear only when positive. Official events show the exact amount, and all
            // others use the LessOrEqual style.
            if (data.Coins > 0)
            {
                AddAttribute(new Coins(data.Coins).Style(data.IsSydenorOfficial
                        ? Coins.FormatStyle.Exact
                        : Coins.FormatStyle.LessOrEqual).GetFormattedValue(),
                    "Images/Design3/Tiles/icon-coin", Colors.Design3.NonContextual.JonquilYellow.Default);
            }
        }
    }
}
