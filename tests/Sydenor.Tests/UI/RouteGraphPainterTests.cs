using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.UIToolkit.Common.Graph;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class RouteGraphPainterTests
    {
        [Fact]
        public void A_multi_lap_profile_repeats_the_lap_and_sits_above_the_bottom_margin()
        {
            // One 1000 m lap climbing 20 m in its first half and descending in its second.
            var lap = new List<RouteGeometryPointData>
            {
                new() { Distance = 0, Altitude = 100 },
                new() { Distance = 500, Altitude = 120 },
                new() { Distance = 1000, Altitude = 100 }
            };

            var samples = RouteGraphPainter.PrepareRouteProfileSamples(lap, null, 9, 0, 2, 1000);

            Assert.Equal(new[] { 100f, 110f, 120f, 110f, 100f, 110f, 120f, 110f, 100f }, samples.Select(s => s.heightValue));

            // 100 px canvas, 10 px line, 30 px margin: 60 px hold the 20 m, so 10 m lie below.
            var mapping = RouteGraphPainter.GetRouteCanvasMapping(lap, 2000, new UnityEngine.Rect(0, 0, 300, 100), 10, 30);
            Assert.Equal(90f, mapping.yMin, 3);
            Assert.Equal(120f, mapping.yMax, 3);
        }
    }
}
