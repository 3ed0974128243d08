/*
 * PColor's constructor takes alpha, red, green and blue in that order, while ToString prints
 * truncated bytes as red, green, blue and alpha.
 */
using PostPros;
using Xunit;

namespace PostPros.Tests
{
    public class PColorTests
    {
        [Fact]
        public void MultiplyingTwoColoursMultipliesEveryChannelAndTruncates()
        {
            PColor product = new PColor(0.5f, 0.5f, 1, 0) * new PColor(0.5f, 0.5f, 0.5f, 1);

            // For alpha and red, 0.5 times 0.5 is 0.25, and 0.25 times 255 is 63.75, which
            // truncates to 63.
            Assert.Equal("RGBA: 63,127,0,63", product.ToString());
        }

        [Fact]
        public void ScalingByAMonoValueKeepsAlpha()
        {
            PColor scaled = new PColor(1, 1, 0.5f, 0) * 0.5f;

            Assert.Equal("RGBA: 127,63,0,255", scaled.ToString());
        }

        [Fact]
        public void AdditionCapsAtOneAndSubtractionFloorsAtZero()
        {
            PColor a = new PColor(1, 0.8f, 0.2f, 0.6f), b = new PColor(0.5f, 0.6f, 0.4f, 0.2f);
            PColor sum = a + b, difference = a - b;

            Assert.Equal(1f, sum.A);
            Assert.Equal(1f, sum.R);
            // Alpha 1.5 and red 1.4 are capped at 1, and green 0.2 minus 0.4 is floored at 0.
            Assert.Equal(0f, difference.G);
        }
    }
}
