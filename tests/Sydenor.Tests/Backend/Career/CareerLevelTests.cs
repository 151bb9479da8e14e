using System.Collections.Generic;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Xunit;

namespace Sydenor.Tests.Backend.Career
{
    public class CareerLevelTests
    {
        [Theory]
        [InlineData(0, -1)]
        [InlineData(100, 0)]
        [InlineData(499, 0)]
        [InlineData(500, 1)]
        [InlineData(5000, 2)]
        public void LevelIndexIsTheLastThresholdReached(int experience, int expected)
        {
            var levels = new List<CareerLevelData>
            {
                new CareerLevelData { Experience = 100 },
                new CareerLevelData { Experience = 500 },
                new CareerLevelData { Experience = 1000 }
            };

            Assert.Equal(expected, CareerManager.GetLevelIndexByExperience(levels, experience));
        }
    }
}
