/*
 * Shows the user's avatar wearing one or more candidate parts, with the first candidate's title
 * and description. When that candidate has physical properties, it also shows aero and weight rank
 * dots against the user's fitted part of the same category. The controller is attached in Awake,
 * and its load calls end by handing the user's setup to SetupModel. SetupModel keeps the avatar
 * hidden behind a loading indicator while the base model and every preview part are fitted, then
 * reveals it and requests a layout. LayoutChildren stacks the labels upward from the bottom edge
 * and leaves out the rank block unless both rank views are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ContentMenu;
using Sydenor.UI.UserProfile.Career;
using PeldaRia.UI;
using UnityEngine;
using Color = Sydenor.UI.Common.Consts.Colors;
using Label = Sydenor.UI.Common.Factories.LabelFactory;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Parameterless address that the screen system uses to reach the avatar preview screen.
    /// </summary>
    public class AvatarPreviewScreenAddress : BaseScreenAddress
    {
        public AvatarPreviewScreenAddress() : base(ScreenType.AvatarPreview, AddressParameters.Empty)
        {
        }
    }
    
    public class AvatarPreviewScreen : ContentScreen, IScaling<DashboardScaling>
    {
        private AvatarView avatarView;
        
        private UILabel titleLabel;
        private LoadingView loadingView;
        private UILabel partNameLabel;
        private UILabel partDescriptionLabel;
        private UILabel comparedToLabel;
        private ComparePhysicalPropertyRankView aeroRankView;
        private ComparePhysicalPropertyRankView weightRankView;

        public AvatarPreviewScreenController Controller { get; private set; }

        /// <summary>
        /// The content view is supplied directly through SetContentView in Initialize instead of
        /// through loaded containers.
        /// </summary>
        protected override bool ShouldLoadContainers()
        {
            return false;
        }

        protected override void Awake()
        {
            base.Awake();

            // Added here so Controller exists as soon as the screen wakes; the controller finds
            // this screen with GetComponent in its own Awake.
            Controller = AddComponent<AvatarPreviewScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            // The avatar view starts inactive and without its customization and full-screen
            // controls; SetupModel activates it only after the model and all preview parts are
            // fitted.
            avatarView = Create<AvatarView>(transform);
            avatarView.name = nameof(avatarView);
            avatarView.ShowAvatarCustomizationButton(false);
            avatarView.ShowFullScreenButton(false);
            avatarView.ShowFullScreenBackground(false);
            avatarView.BackgroundColor = Color.Clear;
            avatarView.Active = false;

            titleLabel = Label.Design3.Create(avatarView.transform, nameof(titleLabel), LabelStyles.Display72,
                Color.Design3.Text.Default, I18n.Get("PreviewLabel").ToUpper());

            partNameLabel = Label.Design3.Create(avatarView.transform, nameof(partNameLabel),
                LabelStyles.Display40,
                Color.Design3.Text.Default);
            partDescriptionLabel = Label.Design3.Create(avatarView.transform, nameof(partDescriptionLabel),
                LabelStyles.Text20,
                Color.Design3.Text.Muted);

            comparedToLabel = Label.Design3.Create(avatarView.transform, nameof(comparedToLabel), LabelStyles.Text16,
                Color.Design3.Text.Subtle);
            // Both rank rows get identical icon size, dot size, spacing and inactive colour so
            // their dots line up; IconSpacing is set later in LayoutChildren from the wider of the
            // two labels.
            aeroRankView = Create<ComparePhysicalPropertyRankView>(avatarView.transform, nameof(aeroRankView));
            aeroRankView.IconSize = new Vector2(24f, 24f);
            aeroRankView.DotSize = new Vector2(16f, 16f);
            aeroRankView.DotSpacing = 8f;

            aeroRankView.InactiveDotColor = Color.Design3.NonContextual.DeepIndigo.Dark;

            weightRankView = Create<ComparePhysicalPropertyRankView>(avatarView.transform, nameof(weightRankView));
            weightRankView.IconSize = new Vector2(24f, 24f);
            weightRankView.DotSize = new Vector2(16f, 16f);
            weightRankView.DotSpacing = 8f;

            weightRankView.InactiveDotColor = Color.Design3.NonContextual.DeepIndigo.Dark;


            SetContentView(avatarView);

            // Created on the screen's own transform after the content view is set, so it stays
            // separate from avatarView and can show while avatarView is inactive.
            loadingView = Create<LoadingView>(transform, nameof(loadingView));
            loadingView.Active = false;
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; ct is passed only to the
        /// avatarView calls. Only the first item drives the labels and ranks, while every item is
        /// fitted on the model. With an empty list it returns right after entering the loading
        /// state, so the loading view stays visible.
        /// </summary>
        public async void SetupModel(UserAvatarSetup userSetup, List<AvatarPartItem> previewItems,
            CancellationToken ct = default)
        {
            avatarView.Active = false;
            loadingView.Active = true;

            var previewPart = previewItems.FirstOrDefault();
            if (previewPart == null) return;

            partNameLabel.Text = previewPart.Title;
            partDescriptionLabel.Text = previewPart.Description;

            if (previewPart.HasPhysicalProperties)
            {
                // The part compared against is the user's fitted part in the preview's category;
                // without one, the ranks are hidden and the preview is still shown.
                var partId = userSetup.Parts.FirstOrDefault(p => p.Category == previewPart.Category)?.Id;
                // Any await can outlive the screen, so IsDestroyed is checked before views are
                // touched again.
                var userPart = string.IsNullOrEmpty(partId) ? null : await Controller.GetPartById(partId);
                if (IsDestroyed()) return;

                aeroRankView.Active = userPart != null;
                weightRankView.Active = userPart != null;
                comparedToLabel.Active = userPart != null;

                if (userPart != null)
                {
                    // Ranks are divided by 10 and rounded onto the 10-dot scale; Math.Round rounds
                    // halves to even, so 47 gives 5 dots, 45 gives 4 and 55 gives 6.
                    aeroRankView.Set(Backend.Avatar.AvatarPhysicsData.Type.Aero, 10, (int) Math.Round(userPart.AeroRank / 10d),
                        (int) Math.Round(previewPart.AeroRank / 10d));
                    weightRankView.Set(Backend.Avatar.AvatarPhysicsData.Type.Weight, 10, (int) Math.Round(userPart.WeightRank / 10d),
                        (int) Math.Round(previewPart.WeightRank / 10d));
                    comparedToLabel.Text = I18n.Get("GarageComparedToLabel", userPart.Title);
                }
            }
            else
            {
                // Hiding all three makes LayoutChildren skip the rank block and place the
                // description directly above the bottom margin.
                comparedToLabel.Active = false;
                aeroRankView.Active = false;
                weightRankView.Active = false;
            }

            // The user's full setup is built first, then each preview part is fitted over it in
            // list order.
            await avatarView.SetupModel(userSetup, ct);
            if (IsDestroyed()) return;

            foreach (var previewItem in previewItems)
            {
                // Uses the part's first available colour, falling back to white when the colour
                // data or list is missing or empty.
                await avatarView.SetupModelPart(previewItem.Category, previewItem.Gender,
                    previewItem.Id, previewItem.AvailableColors?.Colors?.FirstOrDefault()?.ToUnityColor() ?? UnityEngine.Color.white, ct);

                if (IsDestroyed()) return;
            }

            // Revealed only after every part is fitted; the layout request lets the labels, whose
            // text changed above, be trimmed and placed.
            avatarView.Active = true;
            loadingView.Active = false;

            NeedsLayoutChildren = true;
        }

        protected override void ContentMenuSetup(ContentMenuView menu)
        {
            menu.AddBackButton();
            UpdateNavigation();
        }

        /// <summary>
        /// Lays out bottom-up, with y growing downward: currentY starts 40 above the bottom and
        /// moves up past each element. For example, with Height 1080 and a 20-high comparison
        /// label, the label spans 1020–1040 and the weight row ends at 1004.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            // Name and description are trimmed against a width of 554.
            partNameLabel.TrimSize(554);
            partDescriptionLabel.TrimSize(554);

            titleLabel.Left = 40;
            titleLabel.Top = 56;

            var currentY = Height - 40;

            // SetupModel toggles both rank views together, so this is false when the part has no
            // physical properties or no fitted part was found.
            if (weightRankView.Active && aeroRankView.Active)
            {
                comparedToLabel.TrimSize();
                comparedToLabel.Left = titleLabel.Left;
                comparedToLabel.Bottom = currentY;
                currentY = comparedToLabel.Top - 16;

                // Both rows use the wider label plus 32 as icon spacing, so the dot columns start
                // at the same x.
                var labelWidth = Mathf.Max(weightRankView.LabelWidth, aeroRankView.LabelWidth);

                weightRankView.IconSpacing = labelWidth + 32;
                aeroRankView.IconSpacing = labelWidth + 32;

                weightRankView.TrimSize();
                aeroRankView.TrimSize();
                weightRankView.Bottom = currentY;
                weightRankView.Left = titleLabel.Left;
                aeroRankView.Bottom = weightRankView.Top - 8;
                aeroRankView.Left = titleLabel.Left;
                currentY = aeroRankView.Top - 16;
            }

            partDescriptionLabel.Bottom = currentY;
            partDescriptionLabel.Left = titleLabel.Left;

            partNameLabel.Left = titleLabel.Left;
            partNameLabel.Bottom = partDescriptionLabel.Top - 16;

            // A fixed 40×40 indicator, centred horizontally on the content view and vertically on
            // the screen.
            loadingView.Size = new Vector2(40f, 40f);
            loadingView.CenterX = ContentView.CenterX;
            loadingView.CenterY = Height / 2;
        }
    }
}
