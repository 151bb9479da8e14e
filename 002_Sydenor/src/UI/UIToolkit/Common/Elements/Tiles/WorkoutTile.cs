/*
 * Tile for a single workout. It shows the title, a workout profile graph, tags, attributes for
 * duration, TSS and coins, an optional partner logo and a background gradient tinted by
 * difficulty. Set fills all of these from the view model and sets a click that opens the workout
 * detail screen. SetCollectionEditMode dims the profile and hides the tags while editing.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Common;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class WorkoutTile : Tile
    {
        private readonly Label titleLabel;
        private readonly VisualElement workoutGradient;
        private readonly WorkoutProfile workoutProfile;
        private readonly BasicRemoteImage partnerLogo;

        public WorkoutTile(TileSizeType sizeType, WorkoutTileViewModel data = null) :
            this(UitkTileAssets.GetWorkoutTile(sizeType).CloneTree(), data)
        {
        }

        public WorkoutTile(VisualElement root, WorkoutTileViewModel data = null) : base(root)
        {
            titleLabel = root.AssertQ<Label>("TitleLabel");
            // The gradient is looked up with Q, so it may be absent, and SetBackgroundGradient
            // skips it when it is null.
            workoutGradient = root.Q("BackgroundGradient");
            workoutProfile = root.AssertQ<WorkoutProfile>("WorkoutProfile");
            partnerLogo = root.AssertQ<BasicRemoteImage>("PartnerLogo");

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(WorkoutTileViewModel data)
        {
            titleLabel.text = data.Name.ToUpper();
            // TaskCompleted is nullable, and only true dims the profile to 25%. Null and false
            // keep it fully opaque.
            workoutProfile.style.opacity = data.TaskCompleted == true ? 0.25f : 1f;

            // The lambda captures this view model, so the detail screen opens for the data from
            // the latest Set call.
            ClickAction = () =>
                Screens.Push(new WorkoutDetailScreenAddress(data.Id, null, data.FromInactiveTrainingPlan));

            AddTags(data);
            AddAttributes(data);
            SetPartner(data.Partner);
            SetBackgroundGradient(data.Tags);

            // The profile gets the segments and the total duration after the tags and attributes
            // are added.
            workoutProfile.SetData(data.Segments, data.Duration);
            Root.DeactivateChildrenPicking();

            // The caption tag is set last, after picking on the children has been turned off.
            SetCaptionTag(data.CaptionTag);
        }

        private void AddTags(WorkoutTileViewModel data)
        {
            // A null tag list returns before the completion check, so such a workout gets no Done
            // tag either.
            if (data.Tags == null)
                return;

            foreach (var t in data.Tags)
            {
                // Null tags and tags without a name are skipped. Each remaining tag uses dark ink
                // blue together with its own color.
                if (t == null || string.IsNullOrEmpty(t.Name))
                    continue;

                AddTag(t.Name, Colors.Design3.NonContextual.DarkInkBlue.Default, t.GetColor());
            }

            // The Done tag is added after the workout's own tags, so it comes last.
            if (data.TaskCompleted == true)
            {
                AddTag(I18n.Get(nameof(I18n.DoneTag)), Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.DarkInkBlue.Default, 
                    "Images/Design3/RouteDetail/icon-checkmark", Colors.Design3.NonContextual.DarkInkBlue.Default);
            }
        }

        private void AddAttributes(WorkoutTileViewModel data)
        {
            // Duration and TSS are always added. Coins are added only when positive.
            AddAttribute(new Duration(data.Duration).GetFormattedValue(), 
                "Images/Design3/Tiles/icon-duration");
            AddAttribute(new Tss(data.Tss).GetFormattedValue(), 
                "Images/Design3/Tiles/icon-tss");

            if (data.CoinsForCompletion > 0)
            {
                AddAttribute(new Coins(data.CoinsForCompletion).GetFormattedValue(), 
                    "Images/Design3/Tiles/icon-coin", Colors.Design3.NonContextual.JonquilYellow.Default);
            }
        }

        private void SetPartner(PartnerViewModel partnerData)
        {
            // A null partner or an empty logo URL hides the logo.
            string logoUrl = partnerData?.LogoImageUrl;
            if (!string.IsNullOrEmpty(logoUrl))
            {
                partnerLogo.Url = logoUrl;
                partnerLogo.SetDisplay(true);
                return;
            }

            partnerLogo.SetDisplay(false);
        }

        public override void SetCollectionEditMode(bool on)
        {
            // The edit mode dim uses the same 0.25 opacity as a completed task.
            workoutProfile.style.opacity = on ? 0.25f : 1f;
            tags.SetDisplay(!on);
        }

        private void SetBackgroundGradient(IReadOnlyList<WorkoutTagViewModel> allTags)
        {
            if (allTags == null || workoutGradient == null)
                return;
            
            // The checks run in the order easy, medium, hard, and the first match wins. For
            // example, tags containing both "hard" and "easy" give the Easy tint. Without a
            // matching slug, the tint is left unchanged.
            if (allTags.Any(t => t.Slug == "easy"))
            {
                workoutGradient.style.unityBackgroundImageTintColor = Colors.Design3.Difficulty.Easy;
            }
            else if (allTags.Any(t => t.Slug == "medium"))
            {
                workoutGradient.style.unityBackgroundImageTintColor = Colors.Design3.Difficulty.Medium;
            }
            else if (allTags.Any(t => t.Slug == "hard"))
            {
                workoutGradient.style.unityBackgroundImageTintColor = Colors.Design3.Difficulty.Hard;
            }
        }
    }
}
