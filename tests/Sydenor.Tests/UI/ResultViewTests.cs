/*
 * Lays out a result row and a garage tile, reading private fields through reflection to check what
 * they show.
 */
using System.Reflection;
using PeldaRia.UI;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.NewContent.Tiles;
using Sydenor.UI.Training.Dialog.Results;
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

            // The last argument is the gap: 0 for the leader leaves the gap label inactive, and 12
            // turns it on.
            row.Set(Color.white, 1, Color.red, null, "Anna", 600, 0);
            Assert.False(gap.Active);

            row.Set(Color.white, 2, Color.blue, null, "Ben", 612, 12);
            Assert.True(gap.Active);
        }

        [Fact]
        public void A_garage_item_tile_away_from_its_row_start_centres_its_part_image_on_itself()
        {
            var tile = UIRect.Create<GarageItemTileView>("garageItem");
            var image = (UIRect)typeof(BaseTileView).GetField("backgroundImage", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tile);
            // SetTitle is private in AdvancedTileView, so the test invokes it through reflection.
            typeof(AdvancedTileView).GetMethod("SetTitle", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(tile, new object[] { "Aero helmet" });

            tile.Size = new Vector2(400, 400);
            tile.Left = 840;
            tile.LayoutChildrenIfNeeded();

            // A 400-wide tile puts the image centre at 200 in the tile's own space, not at 1040,
            // which would count its left of 840.
            Assert.Equal(200f, image.CenterX);
        }
    }
}
