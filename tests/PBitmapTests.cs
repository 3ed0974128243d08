/*
 * Checks conversions of PBitmap to and from System.Drawing bitmaps and between its mono and
 * multi-channel forms, including how float channel values become bytes.
 */
using PostPros;
using Xunit;

namespace PostPros.Tests
{
    public class PBitmapTests
    {
        [Fact]
        public void BitmapRoundTripKeepsEveryPixelOfAColourImage()
        {
            System.Drawing.Bitmap file = new System.Drawing.Bitmap(2, 3);
            for (int x = 0; x < 2; x++)
                for (int y = 0; y < 3; y++)
                    file.SetPixel(x, y, System.Drawing.Color.FromArgb(200 + x, 10 * y, 100 + x, 50 + y));

            PBitmap image = file;
            System.Drawing.Bitmap back = image;

            Assert.Equal(PBmpType.MultiChannel, image.Channels);
            Assert.Equal(2, back.Width);
            Assert.Equal(3, back.Height);
            for (int x = 0; x < 2; x++)
                for (int y = 0; y < 3; y++)
                    Assert.Equal(file.GetPixel(x, y), back.GetPixel(x, y));
        }

        [Fact]
        public void MonoImageIsDrawnAsOpaqueGrey()
        {
            System.Drawing.Bitmap bitmap = new PBitmap(1, 1, 0.2f);

            // 0.2 times 255 gives 51 in each colour channel, and alpha is 255.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 51, 51, 51), bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void ToMultiChannelTurnsMonoIntoOpaqueGreyAndKeepsAColourImage()
        {
            PBitmap mono = new PBitmap(2, 1, PBmpType.MonoChannel);
            mono.MonoChannel[1, 0] = 0.2f;
            PBitmap colour = new PBitmap(1, 1, PBmpType.MultiChannel);

            PBitmap grey = mono.ToMultiChannel();

            Assert.Equal(PBmpType.MultiChannel, grey.Channels);
            // Mono pixels left at zero become opaque black.
            Assert.Equal("RGBA: 0,0,0,255", grey.MultiChannel[0, 0].ToString());
            Assert.Equal("RGBA: 51,51,51,255", grey.MultiChannel[1, 0].ToString());
            // A bitmap already in colour comes back as the same instance.
            Assert.Same(colour, colour.ToMultiChannel());
        }

        [Fact]
        public void MonoChannelKeepsBytes()
        {
            PBitmap mono = new PBitmap(1, 1, 0.5f);

            // The stored value is held as a byte: 0.5 times 255 is 127.5, truncated to 127.
            Assert.Equal(127 / 255f, mono.MonoChannel[0, 0]);
        }
    }
}
