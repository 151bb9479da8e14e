/*
 * Fills the workout detail header from the view model. It sets the name as title and the
 * description as subtitle, adds tags and the partner logo, then adds author, duration, TSS and
 * coin attributes built by WorkoutHeaderFormatter.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using System.Linq;

namespace Sydenor.UI.Workout.Content {
    public class WorkoutDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<WorkoutHeaderViewModel>> {
        protected override void Populate() {
            var data = ContentContainer.Data;
            SetTitle(data.Name);
            SetSubtitle(data.Description);

            // Tags and attributes are cleared first, so populating again replaces them instead of
            // adding duplicates.
            ClearTags();
            // Skips null tags and tags without a name; each tag view is named from the tag's slug.
            foreach (var tag in data.Tags.Where(x => x != null && !string.IsNullOrEmpty(x.Name))) {
                var tagView = UIRect.Create<TileTagView>(MainBox, "tag-" + tag.Slug);
                tagView.Set(tag.Name, Sydenor.UI.Common.Consts.Colors.Design3.Background.Canvas, tag.GetColor());
                AddTag(tagView);
            }
            SetPartnerLogo(data.Partner);

            ClearAllAttributes();            
            var formatter = new WorkoutHeaderFormatter(data);
            AddAuthorSubtitleAttribute(data.CreatedBy);
            AddAttribute(formatter.Duration);
            AddAttribute(formatter.Tss);
            AddAttribute(formatter.Coins);
        }
    }
}
