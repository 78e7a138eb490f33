/*
 * Checks how PVersion's < and > operators order versions. Parts are compared as numbers, a '+'
 * suffix does not change the result, and missing trailing zero parts count as equal. A comparison
 * with null is false.
 */
using HelperLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class PVersionTests
    {
        [Fact]
        public void CurrentVersion_ComparedWithRecommended_OrdersByNumber()
        {
            // As in MainWindow.IsUpdateRequired: CurrentVersion < VersionCheck?.RecommendedVersion.
            PVersion current = new PVersion("1.2.3.4+3f2c1a9");
            PVersion recommended = null;

            Assert.False(current < recommended);
            Assert.True(current < new PVersion("1.2.10"));
            Assert.False(current < new PVersion("1.2.3.4"));
            Assert.False(current > new PVersion("1.2.3.4"));
            Assert.True(current > new PVersion("1.2.3"));
            // 9 < 10 as numbers, although "10.0" would sort first as text.
            Assert.True(new PVersion("9.9.9") < new PVersion("10.0"));
            Assert.False(new PVersion("2.0") < new PVersion("2.0.0.0"));
            Assert.False(new PVersion("2.0") > new PVersion("2.0.0.0"));
        }
    }
}
