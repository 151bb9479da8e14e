/*
 * Workout tile: Set fills in the title, the duration, TSS and coin attributes, a done tag, the
 * workout's tags, a partner logo and a radial gradient background chosen by difficulty tag, then
 * marks the content ready. The gradient textures are static and shared by all tiles. A click may
 * first show the FTP test promo dialog, and the normal click runs only if the user skips it. The
 * managers are fetched in Awake, which IsFreshFtpTestNeeded depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Content;
using Sydenor.UI.Workout.Dialogs.FtpTestPromo;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;
using Object = UnityEngine.Object;
using Screens = Sydenor.UI.Common.ScreenSystem.Screens;
using static Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Workout.Tiles
{
    public class WorkoutTileView : AdvancedTileView, ISettableTile<WorkoutTileContainer>
    {
        private const string GraphPlaceholderPath = "Images/Design3/Tiles/workout-profile-default";
        private const float GraphHeight = 168.0f;

        private float ProfileHeigth => LargeTile ? 60 : 50;
        private float GraphBottomInset => LargeTile ? 88 : 288;
        private float GraphLeftInset => LargeTile ? 400 : 0;
        private float GraphRightInset => LargeTile ? 30 : 0;

        /// <summary>
        /// True when the workout's task is completed; it dims the tile background through
        /// DimBackground.
        /// </summary>
        private bool challengeOverlay;

        private static Texture2D graphPlaceholderTexture;

        private static Texture2D backgroundGradientEasy;
        private static Texture2D backgroundGradientMedium;
        private static Texture2D backgroundGradientHard;

        /// <summary>
        /// Created once in Initialize and reused; SetDynamicTags adds it again after the workout
        /// tags on every call.
        /// </summary>
        private TileTagView challengeDoneTag;

        /// <summary>
        /// Large tiles trim titles to a fixed 320 units and small tiles to the width less 48, e.g.
        /// 352 for a 400-wide tile.
        /// </summary>
        protected override float TitleTrimSize => LargeTile ? 320 : Width - 48;
        protected override bool ShowBackground => false;
        protected override bool DimBackground => challengeOverlay || base.DimBackground;
        /// <summary>
        /// False while Set runs, and stays false when Set received no workout data.
        /// </summary>
        public override bool ContentReady => contentReady;

        /// <summary>
        /// Hides the base Data behind a typed view; a read gives null if the stored data is not a
        /// WorkoutTileContainer.
        /// </summary>
        public new WorkoutTileContainer Data
        {
            get => base.Data as WorkoutTileContainer;
            private set => base.Data = value;
        }

        protected UIRawImageView workoutBackground;
        private readonly List<TileTagView> dynamicTags = new();
        private bool contentReady;

        private IUserProfile user;

        private IUserProfileManager userProfileManager;
        private IUserSettingsManager userSettingsManager;

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            challengeDoneTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", Get("DoneTag"),
                Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.DarkInkBlue.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default);

            // Placed as the first sibling so it is drawn behind the other tile children.
            workoutBackground = UIRect.Create<UIRawImageView>(transform);
            workoutBackground.name = nameof(workoutBackground);
            workoutBackground.Texture = backgroundGradientMedium;
            workoutBackground.SetAsFirstSibling();
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
            user = userProfileManager.GetUser();
            userSettingsManager = Caliburn.Micro.IoC.Get<IUserSettingsManager>();
        }

        /// <summary>
        /// Logs an error on every call, then fills the tile. With no workout data it clears the
        /// tags and partner logo and returns, leaving ContentReady false and the earlier Data in
        /// place.
        /// </summary>
        public new void Set(WorkoutTileContainer dataContainer, UnitSystem unitSystem)
        {
            Debug.LogError("This legacy tile should not be used anymore!");
            
            contentReady = false;
            var data = dataContainer.Data;

            if (data is null)
            {
                SetDynamicTags(null);
                SetPartnerLogo(null);
                return;
            }

            Data = dataContainer;
            SetDetailPageAddress(new WorkoutDetailScreenAddress(data.Id, isFromInactiveTrainingPlan: data.FromInactiveTrainingPlan));

            SetTitle(data.Name);

            var formatter = new WorkoutFormatter(data);

            ClearAttributes();
            AddAttribute(formatter.ApproxDuration, iconPosition: IconPosition.Top);
            AddAttribute(formatter.Tss, iconPosition: IconPosition.Top);
            AddAttribute(formatter.Coins, iconPosition: IconPosition.Top);

            challengeDoneTag.Set(Get("DoneTag"));
            // Completion both shows the done tag and dims the background; any value other than
            // true counts as not completed.
            challengeDoneTag.Active = dataContainer.Data.TaskCompleted == true;
            challengeOverlay = dataContainer.Data.TaskCompleted == true;

            SetDynamicTags(data.Tags);
            SetPartnerLogo(data.Partner);
            // With null tags or no difficulty tag the previous texture stays, and it may come from
            // an earlier workout.
            SetBackgroundGradient(data.Tags);

            NeedsLayoutChildren = true;
            contentReady = true;
        }
        
        /// <summary>
        /// True when the last FTP test is more than 30 days old; e.g. a test 31 days ago falls
        /// before now minus 30 days, so a fresh test is needed, while one 10 days ago does not.
        /// </summary>
        private bool IsFreshFtpTestNeeded() 
            => userSettingsManager.GetLocalSettings().LastFtpTestDate < DateTime.Now - TimeSpan.FromDays(FtpTestPromoDialog.FreshFtpTestNeededLimit);
        
        public override void OnClicked()
        {
            // The promo shows only when the container asks for it and the last test is stale; a
            // null Data skips the promo.
            if ((Data?.ShowFtpTestsPromo ?? false) && IsFreshFtpTestNeeded())
            {
                var dialog = UIRect.Create<FtpTestPromoDialog>();
                // Skipping continues with the normal click, while proceeding opens the FTP test
                // collection, so the base click does not run.
                dialog.SetSkipAction(() =>
                {
                    base.OnClicked();
                });
                dialog.ShowDialog();
            }
            else
            {
                base.OnClicked();
            }
        }

        private void SetDynamicTags([CanBeNull] IReadOnlyList<WorkoutTagViewModel> tagGroup)
        {
            // Clears the base tag list and destroys the old dynamic tag objects, so repeated Set
            // calls do not pile up tags.
            tags.Clear();
            dynamicTags.ForEach(x => Destroy(x.gameObject));
            dynamicTags.Clear();

            tagGroup = tagGroup ?? Array.Empty<WorkoutTagViewModel>();
            foreach (var tag in tagGroup)
            {
                if (tag is null || string.IsNullOrEmpty(tag.Name)) continue;

                var tagView = AddTag(null, tag.Name, Colors.Design3.NonContextual.DarkInkBlue.Default);
                tagView.BorderColor = tag.GetColor();
                tagView.BorderWidth = 1;
                dynamicTags.Add(tagView);
            }

            tags.Add(challengeDoneTag);
        }

        private void SetBackgroundGradient([CanBeNull] IReadOnlyList<WorkoutTagViewModel> tags)
        {
            if (tags is null) return;

            // Checks run in the order easy, medium, hard, so a workout tagged both easy and hard
            // gets the easy gradient.
            if (tags.Any(t => t?.Slug == "easy"))
            {
                workoutBackground.Texture = backgroundGradientEasy;
                return;
            }

            if (tags.Any(t => t?.Slug == "medium"))
            {
                workoutBackground.Texture = backgroundGradientMedium;
                return;
            }

            if (tags.Any(t => t?.Slug == "hard"))
            {
                workoutBackground.Texture = backgroundGradientHard;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutWorkoutBackground();
            LayoutGraph();
            LayoutPartnerLogo();
        }

        private void LayoutWorkoutBackground()
        {
            workoutBackground.Active = LargeTile;
            // Twice the width on both axes and centred on coordinate 0,0; for a 400-wide tile this
            // is an 800 square, shown only on large tiles.
            workoutBackground.Width = Width * 2;
            workoutBackground.Height = Width * 2;
            workoutBackground.CenterX = 0;
            workoutBackground.CenterY = 0;
        }

        private void LayoutGraph()
        {
        }

        private static void InitTextures()
        {
            // All three textures use the same stops and a radius of 1200; each is created only
            // while its static field is null, so later tiles reuse the existing textures.
            float[] stops = { 0.0f, 0.43f };
            var radius = 1200;

            if (backgroundGradientEasy == null)
            {
                backgroundGradientEasy = Graphics2DUtils.CreateRadialGradientTexture(radius,
                    Colors.Design3.WorkoutGradientEasyColors, stops, 0.0f, 1.0f);
            }

            if (backgroundGradientMedium == null)
            {
                backgroundGradientMedium = Graphics2DUtils.CreateRadialGradientTexture(radius,
                    Colors.Design3.WorkoutGradientMediumColors, stops, 0.0f, 1.0f);
            }

            if (backgroundGradientHard == null)
            {
                backgroundGradientHard = Graphics2DUtils.CreateRadialGradientTexture(radius,
                    Colors.Design3.WorkoutGradientHardColors, stops, 0.0f, 1.0f);
            }

            graphPlaceholderTexture = graphPlaceholderTexture ?? Resources.Load<Texture2D>(GraphPlaceholderPath);
        }
    }
}
