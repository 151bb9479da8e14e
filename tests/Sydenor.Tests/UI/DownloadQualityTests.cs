/*
 * Checks the quality picker of the download dialog and the route tile built from a route overview.
 * Box builds the named element tree that the picker queries: a list of quality buttons, each with
 * three labels. Route builds a route detail whose video set holds the given qualities. The tests
 * feed one into the other and read back each button's visibility and label texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Tests.Support;
using Sydenor.UI.UIToolkit.DownloadQuality;
using UnityEngine.UIElements;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class DownloadQualityTests
    {
        /// <summary>
        /// The element names are the ones the box looks up; buttons sets how many quality slots the
        /// view offers.
        /// </summary>
        private static VisualElement Box(int buttons)
        {
            var list = new VisualElement { name = "QualitiesButtonsList" };
            for (var i = 0; i < buttons; i++)
            {
                var button = new Button { name = "QualityButton" };
                foreach (var label in new[] { "QualityLabel", "SizeLabel", "ResolutionLabel" }) button.Add(new Label { name = label });
                list.Add(button);
            }

            var input = new VisualElement { name = "QualitiesInput" };
            input.Add(list);
            var root = new VisualElement();
            root.Add(input);
            return root;
        }

        /// <summary>
        /// Each tuple is (quality, optical flow, size in bytes); a video's URL is "v" plus its
        /// quality, and the other contract parts are left empty.
        /// </summary>
        private static RouteDetail Route(params (int quality, bool flow, long size)[] videos) =>
            new(new RouteDetailContractData
            {
                Name = "Lakeside Loop", Flags = new List<string>(), SupportedOptions = new RouteSupportedOptionsContractData(),
                VideoSet = videos.Select(v => new RouteVideoSetContractData { Quality = v.quality, IsOpticalFlow = v.flow, SizeBytes = v.size, Url = "v" + v.quality }).ToList()
            }, new RouteGeometryVideoPointsData());

        [Fact]
        public void Qualities_are_offered_lowest_first_and_an_optical_flow_video_replaces_its_plain_twin()
        {
            // With no instances given, every IoC lookup returns null during this test.
            using var ioc = new TestIoC();
            var root = Box(3);
            var box = new DownloadQualityBox(root);

            box.SetQualitiesButtons(Route((1440, false, 2_500_000_000), (720, false, 300_000_000), (720, true, 250_000_000)));

            var buttons = root.Query<Button>("QualityButton").ToList();
            // Three videos but two qualities: the 720 optical-flow video takes the place of its
            // plain 720 twin, so the third button stays hidden.
            Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.visible));
            string Text(Button b, string label) => b.Q<Label>(label).text;
            // The first button shows 720 as "HD" with the optical-flow size, 250,000,000 bytes as
            // "250 MB", not the plain video's 300 MB; the second shows 1440 as "2K" and
            // 2,500,000,000 bytes as "2.5 GB".
            Assert.Equal(new[] { "HD", "250 MB", "720p" }, new[] { Text(buttons[0], "QualityLabel"), Text(buttons[0], "SizeLabel"), Text(buttons[0], "ResolutionLabel") });
            Assert.Equal(new[] { "2K", "2.5 GB" }, new[] { Text(buttons[1], "QualityLabel"), Text(buttons[1], "SizeLabel") });

            // More qualities than the view has buttons, or a quality the app has no name for, cannot be shown.
            Assert.ThrowsAny<ArgumentException>(() => new DownloadQualityBox(Box(1)).SetQualitiesButtons(Route((720, false, 1), (1080, false, 2))));
            // Two buttons are enough for one video here, so this failure comes from quality 2160
            // alone.
            Assert.Throws<KeyNotFoundException>(() => new DownloadQualityBox(Box(2)).SetQualitiesButtons(Route((2160, false, 1))));
        }

        [Fact]
        public void The_screens_route_tile_is_built_for_a_route_without_a_usable_thumbnail()
        {
            // The route data sets no thumbnail; the tile is still expected to be built, with the
            // route's name and a null thumbnail.
            var tile = new RouteTileViewModel(Route((720, false, 1)).RouteOverview);

            Assert.Equal("Lakeside Loop", tile.Name);
            Assert.Null(tile.Thumbnail);
        }
    }
}
