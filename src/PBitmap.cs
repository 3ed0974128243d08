/*
 * Stores an image either as a grid of PColor values or as a single channel of bytes read as floats
 * from 0 to 1. Channels says which, and only the matching image is allocated; the other property
 * stays null. ToMultiChannel and the conversion to System.Drawing.Bitmap expand a single channel
 * to opaque gray. The conversion from Bitmap copies pixels one at a time into a multi-channel
 * image.
 */
namespace PostPros
{
    public class PBitmap
    {
        /// <summary>
        /// Chains to the typed constructor to allocate the image, then overwrites every pixel with
        /// fill.
        /// </summary>
        public PBitmap(int width, int height, PColor fill) : this(width, height, PBmpType.MultiChannel)
        {
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    MultiChannel[x, y] = fill;
        }
        public PBitmap(int width, int height, float fill) : this(width, height, PBmpType.MonoChannel)
        {
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    MonoChannel[x, y] = fill;
        }

        public PBmpType Channels { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public PBitmap(int width, int height, PBmpType type)
        {
            Channels = type;
            Width = width;
            Height = height;
            if (type == PBmpType.MonoChannel)
                MonoChannel = new MonoChannelImage(width, height);
            else
                MultiChannel = new MultiChannelImage(width, height);
        }

        public MultiChannelImage MultiChannel { get; set; }
        public MonoChannelImage MonoChannel { get; set; }

        public PBitmap ToMultiChannel()
        {
            // When the bitmap is already multi-channel this returns the same instance, not a copy,
            // so writes to the result change this bitmap.
            if (Channels == PBmpType.MultiChannel)
                return this;
            PBitmap ret = new PBitmap(Width, Height, PBmpType.MultiChannel);
            for (int x = 0; x < Width; x++)
                for (int y = 0; y < Height; y++)
                    ret.MultiChannel[x, y] = new PColor(1, MonoChannel[x, y], MonoChannel[x, y], MonoChannel[x, y]);
            return ret;
        }

        public class MultiChannelImage
        {
            PColor[,] Image;

            public MultiChannelImage(int width, int height)
            {
                Image = new PColor[width, height];
                // New pixels start as opaque black, with alpha 1 and colour channels 0.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        Image[x, y] = new PColor(1, 0, 0, 0);
            }

            public PColor this[int x, int y]
            {
                get { return Image[x, y]; }
                set { Image[x, y] = value; }
            }
        }

        public class MonoChannelImage
        {
            /// <summary>
            /// One byte per pixel; the indexer maps it to a float from 0 to 1.
            /// </summary>
            byte[,] Image;

            public MonoChannelImage(int width, int height)
            {
                Image = new byte[width, height];
            }

            public float this[int x, int y]
            {
                get { return Image[x, y] / 255f; }
                // The value is scaled and truncated: 0.5 is stored as 127 and reads back as about
                // 0.498.
                set { Image[x, y] = (byte)(value * 255); }
            }
        }

        public static implicit operator PBitmap(System.Drawing.Bitmap bmp)
        {
            PBitmap ret = new PBitmap(bmp.Width, bmp.Height, PBmpType.MultiChannel);
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    ret.MultiChannel[x, y] = bmp.GetPixel(x, y);
            return ret;
        }

        public static implicit operator System.Drawing.Bitmap(PBitmap bmp)
        {
            System.Drawing.Bitmap ret = new System.Drawing.Bitmap(bmp.Width, bmp.Height);
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    ret.SetPixel(x, y, bmp.Channels == PBmpType.MultiChannel ? bmp.MultiChannel[x, y] : new PColor(1, bmp.MonoChannel[x, y], bmp.MonoChannel[x, y], bmp.MonoChannel[x, y]));
            return ret;
        }
    }
}
