/*
 * Binds a route header view model to a UI Toolkit subtree. The constructor looks up the named
 * elements once and registers Set to run when the header container has loaded. Set then fills in
 * the partner logo, the tag chips, the title, the author, the description and the attribute rows,
 * and shows either the personal best or the estimated time. Last, it may open a one-time
 * user-generated-content warning, which depends on the route's origin, the current user, the top
 * screen and the remote settings.
 */
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Detail.Components;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Route.Content;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;
using Color = UnityEngine.ColorUtility;
using Screens = Sydenor.UI.Common.ScreenSystem.Screens;
using UnitSystems = ArApp.Bff.Model.UnitSystems;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class RouteHeader : DetailContainerScript
    {
        private readonly BasicRemoteImage partnerLogo;
        private readonly VisualElement tags;
        private readonly VisualTreeAsset tagAsset;
        private readonly Label title;
        private readonly AuthorElement author;
        private readonly DetailDescription description;
        private readonly Label distance;
        private readonly Label elevation;
        private readonly Label eta;
        private readonly Label personalBest;
        private readonly Label coins;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserProfileManager userProfileManager;

        /// <summary>
        /// Chains to the root-only constructor first, so every element is queried and Set is
        /// registered before InitContainer hands over the container.
        /// </summary>
        public RouteHeader(VisualElement root, DetailPageHeaderContainer<RouteHeaderViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public RouteHeader(VisualElement root) : base(root)
        {
            this.RegisterContainerLoaded<DetailPageHeaderContainer<RouteHeaderViewModel>>(Set);
            this.partnerLogo = root.AssertQ<BasicRemoteImage>("PartnerLogo");
            this.tags = root.AssertQ("Tags");
            // The first child of Tags serves only as a template for tag chips and is then removed,
            // so the UXML must give Tags at least one child or this indexing throws.
            this.tagAsset = this.tags[0].GetTemplate();
            this.tags.Clear();
            this.title = root.AssertQ<Label>("Title");
            this.author = new AuthorElement(root.AssertQ("Author"));
            this.description = new DetailDescription(root.AssertQ("Description"));
            var attributes = root.AssertQ("Attributes");
            // Each attribute row is found by name, and the first Label inside it holds the value,
            // so the row itself (the label's parent) can be hidden as a unit later.
            this.distance = attributes.AssertQ("Distance").AssertQ<Label>();
            this.elevation = attributes.AssertQ("Elevation").AssertQ<Label>();
            this.eta = attributes.AssertQ("Eta").AssertQ<Label>();
            this.personalBest = attributes.AssertQ("Pr").AssertQ<Label>();
            this.coins = attributes.AssertQ("Coins").AssertQ<Label>();
            
            // Both managers are resolved once from the Caliburn IoC container and reused by every
            // later Set call.
            this.userSettingsManager = IoC.Get<IUserSettingsManager>();
            this.userProfileManager = IoC.Get<IUserProfileManager>();
        }

        private void Set(DetailPageHeaderContainer<RouteHeaderViewModel> container)
        {
            RouteHeaderViewModel data = container.Data;
            if (data.Partner == null)
            {
                partnerLogo.SetDisplay(false);
            }
            else
            {
                partnerLogo.SetDisplay(true);
                partnerLogo.Url = data.Partner.LogoImageUrl;
            }
            
            // Cleared on every Set so that reloading the container does not pile up duplicate
            // tags.
            this.tags.Clear();
            if (data.IsOfficialContent)
            {
                // Official routes get a chip with the translated official label, a yellow accent
                // and the official icon, and the remaining argument is left at its default.
                this.tags.Add(new TileTag(this.tagAsset.CloneTree(), I18n.Get("OfficialTag"),
                    Colors.Design3.Background.Canvas, Colors.Design3.NonContextual.JonquilYellow.Default,
                    @"Images/Design3/RouteDetail/icon-official",
                    default).Root);
            }

            // Private routes get a lock chip, which can sit next to the official chip when both
            // conditions hold.
            if (data.Accessibility == RouteAccessibility.Private)
            {
                this.tags.Add(new TileTag(this.tagAsset.CloneTree(), I18n.Get("EventDetailHeaderPrivateTitle"),
                    Colors.Design3.Background.Canvas,
                    default,
                    @"Images/Design3/RouteDetail/icon-lock",
                    default).Root);
            }

            this.title.text = data.Name.ToUpper();
            
            this.author.Set(data.CreatedBy, true);
            
            this.description.SetText(data.Description);
            
            // One formatter, built from the same data, supplies every formatted attribute string
            // below.
            var formatter = new RouteHeaderFormatter(data);
            
            this.distance.text = formatter.Length.GetFormattedValue();
            this.elevation.text = formatter.UpClimb.GetFormattedValue();
            // A recorded time replaces the estimate: with PersonalRecordSeconds = 0 the ETA row
            // shows, and with 754 the ETA row is hidden and the personal best row shows. The
            // parent rows are toggled so that icon and label disappear together.
            if (data.PersonalRecordSeconds > 0)
            {
                this.eta.parent.SetDisplay(false);
                this.personalBest.parent.SetDisplay(true);
                this.personalBest.text = formatter.PersonalRecord.GetFormattedValue();
            }
            else
            {
                this.eta.parent.SetDisplay(true);
                this.personalBest.parent.SetDisplay(false);
                this.eta.text = formatter.EstimatedTime.GetFormattedValue();
            }
            this.coins.text = formatter.Coins.GetFormattedValue();

            // Runs after all fields are filled, so any dialog opens over a complete header.
            TryShowUgcWarning(data);
        }

        /// <summary>
        /// Each guard returns early, so the dialog opens only for non-official content by another
        /// user, while a DetailContentScreen is on top, when the flag is unset and the remote
        /// setting is on.
        /// </summary>
        private void TryShowUgcWarning(RouteHeaderViewModel data)
        {
            if (data.IsOfficialContent)
            {
                return;
            }

            // When CreatedBy is null the left side is null, so the check matches only if the
            // current user's uid is null as well.
            if (data.CreatedBy?.FirebaseUid == this.userProfileManager.GetUser().FirebaseUid)
            {
                return;
            }
            
            if (Screens.TopScreen is not DetailContentScreen)
            {
                return;
            }
            
            var remoteSettings = this.userSettingsManager.GetRemoteSettings();

            // A missing flag key leaves dialogShown false, which counts as "not shown yet".
            remoteSettings.OneTimeFlags.TryGetValue("user-generated-content-warning", out var dialogShown);
            if (dialogShown || !remoteSettings.ShowUserGeneratedContentWarning)
            {
                return;
            }
            
            Screens.ShowUitkDialog(new UserGeneratedContentWarningDialog(), false);
        }
    }
}
