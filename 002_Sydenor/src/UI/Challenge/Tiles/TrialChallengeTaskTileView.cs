/*
 * Shows one task of a trial challenge: a task-type icon, a heading, a description and a Done tag.
 * Set chooses the heading, description and icon from the task type and dims the icon to 40%
 * opacity once the task is completed. LayoutChildren stacks the views upward from the bottom edge
 * and pins the tag to the top-right corner.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.Backend.Translation;
using ArApp.Bff.Model.Response.TrialChallenge;
using UnityEngine;

namespace Sydenor.UI.Challenge.Tiles
{
    public class TrialChallengeTaskTileView : BaseTileView, ISettableTile<TrialChallengeTaskTileContainer>
    {

        private UIImage taskTypeIcon;
        private TileTagView completedTag;
        private UILabel taskTypeLabel;
        private UILabel taskTypeDescriptionLabel;

        private const string IconJustRidePath = "Images/Design3/TrialChallenge/icon-task-justride";
        private const string IconWorkoutPath = "Images/Design3/TrialChallenge/icon-task-workout";
        private const string IconTimeTrialPath = "Images/Design3/TrialChallenge/icon-task-timetrial";

        /// <summary>
        /// The tile draws no background image; Initialize sets a plain canvas color instead.
        /// </summary>
        protected override bool ShowBackground => false;

        public new TrialChallengeTaskTileContainer Data
        {
            get => base.Data as TrialChallengeTaskTileContainer;

            set => base.Data = value;
        }


        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            // The tag is created directly with a fixed 24 height and prefilled by EarlySet, so Set
            // only has to refresh its text.
            completedTag = UIRect.Create<TileTagView>(transform);
            completedTag.name = "completedTag";
            completedTag.Height = 24;
            completedTag.EarlySet("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag"), Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.Button.Accent.Text.Default, Colors.Design3.Button.Accent.Text.Default);

            taskTypeIcon = UIRect.Create<UIImage>(transform);
            taskTypeIcon.name = "taskTypeIcon";
            taskTypeIcon.Size = new Vector2(80, 80);

            taskTypeLabel = LabelFactory.Design3.Create(transform, "taskTypeLabel", LabelStyles.Display40,
                Colors.Design3.Text.Default);
            taskTypeLabel.Alignment = TextAnchor.MiddleLeft;
            taskTypeDescriptionLabel = LabelFactory.Design3.Create(transform, "taskTypeDescriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            taskTypeDescriptionLabel.Alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Returns early when the container's inner data is missing, leaving the previous content
        /// in place. Data is assigned before GetTextsFromTaskType because that method reads the
        /// descriptions through Data.
        /// </summary>
        public void Set(TrialChallengeTaskTileContainer dataContainer, UnitSystem unitSystem)
        {
            var dataItem = dataContainer.Data?.Data;
            if (dataItem == null)
            {
                return;
            }

            Data = dataContainer;
            var (title, description, icon) = GetTextsFromTaskType(dataItem.TaskType);
            taskTypeIcon.Sprite = Resources.Load<Sprite>(icon);
            completedTag.Active = dataItem.IsCompleted;

            completedTag.Set(I18n.Get("DoneTag"));
            // Unity's Color is a struct, so changing alpha on this local copy leaves the shared
            // palette color untouched.
            var iconColor = Colors.Design3.NonContextual.ElectricViolet.Default;
            iconColor.a = dataItem.IsCompleted ? 0.4f : 1;
            taskTypeIcon.Color = iconColor;

            taskTypeLabel.Text = title;
            taskTypeDescriptionLabel.Text = description;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Labels are trimmed to Width - 48 to keep a 24 margin on each side. Example: height 300
        /// puts the description's bottom at 235, with the heading 24 above it and the icon 24 above
        /// the heading.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            completedTag.TrimWidth();
            completedTag.Top = 12;
            completedTag.Right = Width - 12;

            taskTypeDescriptionLabel.TrimSize(Width - 48);
            taskTypeLabel.TrimSize(Width - 48);

            taskTypeDescriptionLabel.Bottom = Height - 65;
            taskTypeDescriptionLabel.Left = 24;

            taskTypeLabel.Bottom = taskTypeDescriptionLabel.Top - 24;
            taskTypeLabel.Left = 24;

            taskTypeIcon.Bottom = taskTypeLabel.Top - 24;
            taskTypeIcon.Left = 24;
        }

        /// <summary>
        /// RideRoute and any unlisted task type fall through to the just-ride texts and icon; time
        /// trial tasks share the just-ride heading.
        /// </summary>
        private (string title, string description, string icon) GetTextsFromTaskType(TrialChallengeTaskType taskType)
        {
            switch (taskType)
            {
                case TrialChallengeTaskType.DoWorkout:
                    {
                        return (I18n.Dashboard.Get("trainingTypeWorkout"), Data.Data.WelcomeChallengeTaskWorkoutDescription, IconWorkoutPath);
                    }
                case TrialChallengeTaskType.RideTimeTrial:
                    {
                        return (I18n.Dashboard.Get("startRide"), Data.Data.WelcomeChallengeTaskTimeTrialDescription, IconTimeTrialPath);
                    }
                case TrialChallengeTaskType.RideRoute:
                default:
                    {
                        return (I18n.Dashboard.Get("startRide"), Data.Data.WelcomeChallengeTaskJustRideDescription, IconJustRidePath);
                    }
            }
        }

    }
}
