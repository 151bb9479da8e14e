/*
 * Fills a workout detail header from its view model: partner logo, coloured tags, upper-cased
 * title, author, description, and the duration, TSS and coins attributes. The constructor looks up
 * the elements, keeps the first child of the Tags container as a template and removes it. Set then
 * rebuilds the tag list from that template and formats the attributes through
 * WorkoutHeaderFormatter. It hides the TSS and coins blocks when their values are zero or less.
 */
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Detail.Components;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Content;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class WorkoutHeader : DetailContainerScript
    {
        private readonly BasicRemoteImage partnerLogo;

        private readonly VisualElement tags;

        private readonly VisualTreeAsset tagAsset;

        private readonly Label title;

        private readonly AuthorElement author;

        private readonly DetailDescription description;

        private readonly Label duration;

        private readonly Label tss;

        private readonly Label coins;

        public WorkoutHeader(VisualElement root, DetailPageHeaderContainer<WorkoutHeaderViewModel> container)
            : this(root)
        {
            InitContainer(container);
        }

        public WorkoutHeader(VisualElement root)
            : base(root)
        {
            this.RegisterContainerLoaded<DetailPageHeaderContainer<WorkoutHeaderViewModel>>(Set);
            partnerLogo = root.AssertQ<BasicRemoteImage>("PartnerLogo");

            tags = root.AssertQ("Tags");
            // The Tags container is expected to hold a sample tag in the markup; its template is
            // kept for cloning and the sample is removed.
            tagAsset = tags[0].GetTemplate();
            tags.Clear();

            title = root.AssertQ<Label>("Title");
            author = new AuthorElement(root.AssertQ("Author"));
            description = new DetailDescription(root.AssertQ("Description"));
            var attributes = root.AssertQ("Attributes");
            duration = attributes.AssertQ("Duration").AssertQ<Label>();
            tss = attributes.AssertQ("Tss").AssertQ<Label>();
            coins = attributes.AssertQ("Coins").AssertQ<Label>();
        }

        private void Set(DetailPageHeaderContainer<WorkoutHeaderViewModel> container)
        {
            var workout = container.Data;

            // Without a partner the logo is hidden, and no URL is set.
            if (workout.Partner == null)
            {
                partnerLogo.SetDisplay(false);
            }
            else
            {
                partnerLogo.SetDisplay(true);
                partnerLogo.Url = workout.Partner.LogoImageUrl;
            }

            // Cleared first so a repeated Set replaces the tags instead of appending to them.
            tags.Clear();
            // Tags that are null or have no name are skipped.
            var visibleTags = workout.Tags.Where(x => !string.IsNullOrEmpty(x?.Name));

            foreach (var tag in visibleTags)
            {
                tags.Add(new TileTag(tagAsset.CloneTree(), tag.Name, Colors.Design3.Background.Canvas, tag.GetColor()).Root);
            }

            title.text = container.Data.Name.ToUpper();
            author.Set(workout.CreatedBy, false);
            description.SetText(workout.Description);
            var formatter = new WorkoutHeaderFormatter(workout);

            duration.text = formatter.Duration.GetFormattedValue();
            tss.text = formatter.Tss.GetFormattedValue();
            // The whole attribute block is hidden, not just its label, when the workout has no TSS
            // or gives no coins.
            tss.parent.SetDisplay(workout.Tss > 0);
            coins.text = formatter.Coins.GetFormattedValue();
            coins.parent.SetDisplay(workout.CoinsForCompletion > 0);
        }
    }
}
