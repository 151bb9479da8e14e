/*
 * Checks VersionComparer.Compare: parts compare as numbers, so 3.10.0 beats 3.9.9; missing parts
 * count as zero; null sorts before any version.
 */
using PeldaRia.Utils;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class VersionComparerTests
    {
        [Fact]
        public void VersionsCompareByNumericPartsWithMissingPartsAsZero()
        {
            Assert.True(VersionComparer.Compare("3.10.0", "3.9.9") > 0);
            Assert.True(VersionComparer.Compare("4.0.1", "4.1") < 0);
            Assert.Equal(0, VersionComparer.Compare("4.1", "4.1.0"));
            Assert.True(VersionComparer.Compare(null, "1.0") < 0);
        }
    }
}
