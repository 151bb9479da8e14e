/*
 * Fills a prebuilt training plan tile from a TrainingPlanTileViewModel. The tile either clones the
 * template for its size from UitkTileAssets or wraps a tree it is given, and looks up its named
 * child elements once. Set then writes the title, description, image, click navigation, tags,
 * attributes, progress and caption tag from the view model. Set runs in the constructor when data
 * is passed, or can be called later on an empty tile.
 */
using TrainingPlanState = Sydenor.Backend.TrainingPlan.Model.TrainingPlanState;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common;
using System;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Translation;
using NonContextual = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class TrainingPlanTile : Tile
    {
        private readonly Label titleLabel;
        private readonly Label descriptionLabel;
        private readonly SegmentedProgress progress;
        private readonly RemoteImage image;

        /// <summary>
        /// Clones the template for this size from UitkTileAssets, which throws
        /// ArgumentOutOfRangeException for any size other than Small or Large.
        /// </summary>
        public TrainingPlanTile(TileSizeType sizeType, TrainingPlanTileViewModel data = null)
            : this(UitkTileAssets.GetTrainingPlanTile(sizeType).CloneTree(), data)
        {
        }

        /// <summary>
        /// The named elements are looked up before Set runs, because Set writes into them. Data may
        /// be null to build an empty tile that is filled later.
        /// </summary>
        public TrainingPlanTile(VisualElement root, TrainingPlanTileViewModel data = null) : base(root)
        {
            titleLabel = root.AssertQ<Label>("TitleLabel");
            descriptionLabel = root.AssertQ<Label>("DescriptionLabel");
            progress = new SegmentedProgress(root.AssertQ("SegmentedProgress"));
            image = root.AssertQ<RemoteImage>("Image");

            if (data != null)
                Set(data);
        }

        public void Set(TrainingPlanTileViewModel data)
        {
            titleLabel.text = data.Name.ToUpper();
            descriptionLabel.SetTextOrHide(data.Description);
            image.Url = data.BackgroundImageUrl.OriginalString;
            // The lambda captures this view model, so a click pushes the detail address for the Id
            // passed to the most recent Set, since each Set replaces ClickAction.
            ClickAction = () => { ScreenSystem.Screens.Push(new TrainingPlanDetailScreenAddress(data.Id)); };
            AddTags(data);
            AddAttributes(data);
            SetProgress(data);
            Root.DeactivateChildrenPicking();
            SetCaptionTag(data.CaptionTag);
        }

        private void AddTags(TrainingPlanTileViewModel data)
        {
            if (data.Tags == null)
                return;

            // x?.Name turns a null tag into a null name, so null entries and tags with empty names
            // are both skipped.
            foreach (var tag in data.Tags.Where(x => !string.IsNullOrEmpty(x?.Name)))
            {
                AddTag(tag.Name, NonContextual.DarkInkBlue.Default, tag.Color);
            }

            // State tags are added after the content tags. Both checks test the same enum value,
            // so at most one of the Joined or Done tags is added.
            if (data.State == TrainingPlanState.InProgress)
            {
                AddTag(I18n.Get("JoinedTag"), NonContextual.Eucalyptus.Default, NonContextual.DarkInkBlue.Default,
                    "Images/Design3/RouteDetail/icon-checkmark", NonContextual.DarkInkBlue.Default);
            }

            if (data.State == TrainingPlanState.Completed)
            {
                AddTag(I18n.Get("DoneTag"), NonContextual.JonquilYellow.Default, NonContextual.DarkInkBlue.Default,
                    "Images/Design3/RouteDetail/icon-checkmark", NonContextual.DarkInkBlue.Default);
            }
        }

        private void AddAttributes(TrainingPlanTileViewModel data)
        {
            AddAttribute(new Calendar(data.ExpectedPlanDuration).GetFormattedValue(),
                "Images/Design3/ValueIcons/icon-calendar");
            // TotalHours is fractional: 90 minutes of workload per week gives 1.5.
            AddAttribute(new Workload(data.AverageWorkloadPerWeek.TotalHours).GetFormattedValue(),
                "Images/Design3/ValueIcons/icon-duration");

            // Plans with no coin reward, or a negative count, get no coin attribute.
            if (data.CoinsForCompletion > 0)
            {
                AddAttribute(new Coins(data.CoinsForCompletion).GetFormattedValue(), "Images/Design3/Tiles/icon-coin",
                    NonContextual.JonquilYellow.Default);
            }
        }

        private void SetProgress(TrainingPlanTileViewModel plan)
        {
            // Unregistered plans and plans with no progress data show an empty bar as 0 of 0.
            // Otherwise Target is passed as the total and Current as the done count, the same
            // order TrialChallengeTile uses.
            if (plan.State == TrainingPlanState.NotRegistered || plan.Progress == null)
            {
                progress.SetProgress(0, 0);
                return;
            }

            progress.SetProgress(plan.Progress.Target, plan.Progress.Current);
        }
    }
}
