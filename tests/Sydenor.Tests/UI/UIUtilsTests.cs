using Sydenor.UI.Common;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class UIUtilsTests
    {
        [Fact]
        public void RoundedOutlineCoversOnlyTheBandInsideTheRoundedEdge()
        {
            var radius = new Vector4(10, 10, 10, 10);

            // A full fill (band as wide as half the side) covers the middle.
            Assert.Equal(1f, UIUtils.GetIntensity(20, 20, 40, 40, radius, 20));
            // The corner pixel lies outside the rounded edge.
            Assert.Equal(0f, UIUtils.GetIntensity(0, 0, 40, 40, radius, 20));
            // A 2 px outline covers the edge of a straight side but leaves the inside empty.
            Assert.Equal(1f, UIUtils.GetIntensity(0, 20, 40, 40, radius, 2));
            Assert.Equal(0f, UIUtils.GetIntensity(20, 20, 40, 40, radius, 2));
        }
    }
}
