/*
 * Checks details of several separate views: the gap label of a result row, how a garage item tile
 * centres its image, the icon size of a value view, and the cut-out of a tutorial overlay. Private
 * fields and a non-public method are reached through reflection, so renaming them breaks these
 * tests at run time, not at compile time.
 */
using System.Reflection;
using PeldaRia.UI;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Tests.Support;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.NewContent.Tiles;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Tutorial;
using Sydenor.UI.Tutorial.NewUserTutorial;
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class ResultViewTests
    {
        [Fact]
        public void A_row_set_for_the_leader_and_then_for_a_later_position_shows_its_gap()
        {
            var row = UIRect.Create<ResultView>("result");
            var gap = (UIRect)typeof(ResultView).GetField("userTimeDiffLabel", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(row);

            // The leader, at position 1 with a 0 difference, is expected to hide the gap label.
            row.Set(Color.white, 1, Color.red, null, "Anna", 600, 0);
            Assert.False(gap.Active);

            // The same row is reused for position 2 with a 12 difference, and the label is
            // expected to be shown again.
            row.Set(Color.white, 2, Color.blue, null, "Ben", 612, 12);
            Assert.True(gap.Active);
        }

        [Fact]
        public void A_garage_item_tile_away_from_its_row_start_centres_its_part_image_on_itself()
        {
            var tile = UIRect.Create<GarageItemTileView>("garageItem");
            var image = (UIRect)typeof(BaseTileView).GetField("backgroundImage", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tile);
            // A title is set through the non-public SetTitle so the tile lays out with its label
            // filled.
            typeof(AdvancedTileView).GetMethod("SetTitle", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tile, new object[] { "Aero helmet" });

            tile.Size = new Vector2(400, 400);
            // A left edge of 840 moves the tile far from its row start; the image centre is still
            // expected at 200, half the 400 width, so it is measured in the tile's own space, not
            // at 1040.
            tile.Left = 840;
            tile.LayoutChildrenIfNeeded();

            Assert.Equal(200f, image.CenterX);
        }

        [Fact]
        public void A_value_with_its_icon_on_top_scales_the_icon_to_the_given_height()
        {
            // Any lookup of a user profile manager gets one whose GetUser returns a fake profile
            // with empty answers.
            using var ioc = new TestIoC(Fake<IUserProfileManager>.Of((name, _) => name == nameof(IUserProfileManager.GetUser) ? Fake<IUserProfile>.Of() : null));

            // The 16 passed here is the icon height that the assert expects on the image.
            var view = (UIImageLabel)new ApiBaseFormatters.Tss(42f).CreateValueView(null, LabelStyles.Text20Bold, Color.white, true, 16, iconPosition: IconPosition.Top);

            Assert.Equal(16f, view.Image.Height);
        }

        [Fact]
        public void A_tutorial_overlay_with_a_sprite_path_keeps_its_cut_out()
        {
            var overlay = UIRect.Create<OldUserTutorialOverlayView>("overlay");
            overlay.Size = new Vector2(800, 600);

            // The cut-out rectangle (100, 100, 200 by 40) is given together with a sprite path,
            // and the SlicedImageInQuad's private rect is expected to keep exactly that rectangle.
            overlay.Set(new Rect(100, 100, 200, 40), "Images/Tutorial/cutout", 20, 4, Color.black, Color.clear, Color.white);

            var image = overlay.GetComponent<SlicedImageInQuad>();
            Assert.Equal(new Rect(100, 100, 200, 40), (Rect)typeof(SlicedImageInQuad).GetField("rect", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(image));
        }
    }
}
