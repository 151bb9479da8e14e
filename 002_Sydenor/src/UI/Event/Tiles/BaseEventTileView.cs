/*
 * Fills and lays out an event tile from a container whose view model carries the event's title,
 * timing, stats, flags and optional elevation points. Set is the entry point: it stores the
 * container, rebuilds the title, subtitle, tags and attribute chips, then feeds the route profile
 * view that Initialize created. AddTags reads the stored container back, so it relies on Set
 * assigning Data before it runs. Subclasses extend AddTags and override Set. Layout places the
 * background by tile size and pins the profile strip along the bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Event.Content;
using Sydenor.UI.Route.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Event.Tiles
{
    public abstract class BaseEventTileView<T, K> : AdvancedTileView, ISettableTile<T>
        where T : TileContainer<K>
        where K : EventTileViewModel
    {
        private TileRouteProfileView profileView;
        /// <summary>
        /// Stays false while Set is filling the tile, so ContentReady reports not ready until Set's
        /// last step finishes.
        /// </summary>
        private bool contentReady = false;
        
        private float ProfileHeight => this.LargeTile ? 60 : 50;
        
        public override bool ContentReady => base.ContentReady && this.contentReady;

        public new virtual T Data
        {
            get => base.Data as T;
            protected set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.profileView = UIRect.Create<TileRouteProfileView>(transform, name: "profileView");
        }
        
        public virtual void Set(T dataContainer, UnitSystem unitSystem)
        {
            K viewModel = dataContainer.Data;

            // A container without a view model is ignored, which leaves the previous Data and
            // content in place.
            if (viewModel == null)
            {
                return;
            }
            
            this.Data = dataContainer;
            this.contentReady = false;
            // EventTileView and EventInvitationTileView set the address again after base.Set, so
            // theirs replaces this one.
            SetDetailPageAddress(new EventDetailScreenAddress(viewModel.EventId));
            
            SetTitle(viewModel.Title);

            DateTime startDateTime = EventTimeHelper.SyncStartTimeAsync(viewModel.StartDateTime);
            SetSubtitle(EventTimeHelper.GetEventTimeStatusText(startDateTime, viewModel.Status, viewModel.Type));

            // Tags and attributes are cleared first so that calling Set again on the same tile
            // does not append to the old ones.
            ClearTags();
            AddTags();

            var formatter = new EventTileFormatter(viewModel);

            ClearAttributes();
            AddAttribute(formatter.Distance);
            AddAttribute(formatter.UpClimb);
            AddAttribute(formatter.RegisteredUsers);
            // Official events show the coin value in the muted-text, white-icon style, and all
            // other events use the tag-icon style.
            AddAttribute(formatter.Coins.Style(viewModel.IsSydenorOfficial ? ApiBaseFormatters.Coins.FormatStyle.OneCoinTextMutedIconWhite : ApiBaseFormatters.Coins.FormatStyle.OneCoinTagIcon));

            SetBackgroundImage(viewModel.Thumbnail);

            // Profile points are optional; when they are null, the profile view is deactivated
            // below.
            List<RouteGeometryPointData> profile = viewModel.SimplifiedGeometryPoints?.ToList();

            if (profile != null)
            {
                // The ascent is cast to int, which drops any fraction, so 412.8 becomes 412.
                profileView.Set(profile, 0, (int)viewModel.AscendedMeters);
            }

            profileView.Active = profile != null;

            this.NeedsLayoutChildren = true;
            this.contentReady = true;
        }

        protected virtual void AddTags()
        {
            K viewModel = this.Data.Data;

            // The type tag has no icon, and for event types other than race and group ride its
            // text is null.
            AddTag(null, EventTypeTag(viewModel.Type), backgroundColor: Colors.Design3.Background.Canvas);

            if (!viewModel.IsPublic)
            {
                AddTag("Images/Design3/Tiles/icon-lock", null, backgroundColor: Colors.Design3.Background.Canvas);
            }

            if (!viewModel.Drafting)
            {
                AddTag("Images/Design3/Tiles/icon-no-drafting", null, backgroundColor: Colors.Design3.Background.Canvas);
            }
            
            // Exactly one equipment tag is added: the smart-trainer icon for trainer-only events,
            // the bicycle icon otherwise.
            AddTag(viewModel.IsOnlySmartTrainers
                ? "Images/Design3/Tiles/icon-smart-trainer"
                : "Images/Design3/Tiles/icon-bicycle-athletic", null, backgroundColor: Colors.Design3.Background.Canvas);

            if (viewModel.IsSydenorOfficial)
            {
                AddTag("Images/Design3/Tiles/icon-tag-official", null,
                    Colors.Design3.NonContextual.JonquilYellow.Default,
                    null,
                    Colors.Design3.NonContextual.DarkInkBlue.Default);
            }

            if (viewModel.IsRegistered)
            {
                AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag"),
                    Colors.Design3.NonContextual.Eucalyptus.Default,
                    Colors.Design3.NonContextual.DarkInkBlue.Default,
                    Colors.Design3.NonContextual.DarkInkBlue.Default);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutProfile();
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();

            // Large tiles center the background image horizontally, and small tiles align its
            // right edge with the tile's right edge.
            if (this.LargeTile)
            {
                this.backgroundImage.CenterX = Width / 2f;
            }
            else
            {
                this.backgroundImage.Right = Width;
            }
        }

        /// <summary>
        /// Stretches the profile across the full tile width and anchors it to the tile's bottom, so
        /// a 200-high large tile gets a strip from 140 to 200.
        /// </summary>
        private void LayoutProfile()
        {
            profileView.Width = Width;
            profileView.Height = this.ProfileHeight;
            profileView.Left = 0;
            profileView.Bottom = Height;
        }
        
        /// <summary>
        /// Returns upper-cased localized text for races and group rides, and null for any other
        /// type.
        /// </summary>
        private static string EventTypeTag(EventType type)
        {
            return type switch
            {
                EventType.Race => I18n.Get("EventTileTypeRaceTag").ToUpper(),
                EventType.GroupRide => I18n.Get("EventTileTypeGroupRideTag").ToUpper(),
                _ => null
            };
        }
    }
}
