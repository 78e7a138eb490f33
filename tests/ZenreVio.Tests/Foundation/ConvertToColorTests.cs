/*
 * Checks that Functions.ConvertToColor gives the right colour for a hex code with or without a
 * leading '#' while many threads call it at once, that a blank code gives white, and that text
 * that is not a colour throws FormatException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class ConvertToColorTests
    {
        [Fact]
        public void ConvertToColor_ManyThreadsAtOnce_EachCodeGetsItsOwnColour()
        {
            // The status board converts every row's colour code, with or without '#', on several threads.
            string[] codes = { "FF0000", "#00FF00", "0000FF", "#FFFFFF", "000000", "#808080" };
            Color[] colours = new Color[48];
            // Even indices pass the code as listed, and odd ones force exactly one '#': for i = 7,
            // codes[1] is "#00FF00", TrimStart leaves "00FF00" and "#00FF00" is passed.
            Parallel.For(0, colours.Length, i => colours[i] = Functions.ConvertToColor(i % 2 == 0 ? codes[i % 6] : "#" + codes[i % 6].TrimStart('#')));

            Assert.All(Enumerable.Range(0, colours.Length), i => Assert.Equal(ColorConverter.ConvertFromString("#" + codes[i % 6].TrimStart('#')), colours[i]));
            Assert.Equal(Colors.White, Functions.ConvertToColor(" "));
            Assert.Throws<FormatException>(() => Functions.ConvertToColor("no colour"));
        }
    }
}
