/*
 * Holds an ARGB color as four bytes and exposes them as floats from 0 to 1. It converts to and
 * from WPF and System.Drawing colors and supports arithmetic on each channel.
 */
using System;
using System.Linq;

namespace PostPros
{
    public struct PColor
    {
        byte r, g, b, a;
        public float R { get { return r / 255f; } set { r = (byte)(value * 255); } }
        public float G { get { return g / 255f; } set { g = (byte)(value * 255); } }
        public float B { get { return b / 255f; } set { b = (byte)(value * 255); } }
        public float A { get { return a / 255f; } set { a = (byte)(value * 255); } }

        /// <summary>
        /// Float channels are scaled by 255 and truncated, in argument order alpha, red, green,
        /// blue.
        /// </summary>
        public PColor(float a, float r, float g, float b)
        {
            this.r = (byte)(r * 255);
            this.g = (byte)(g * 255);
            this.b = (byte)(b * 255);
            this.a = (byte)(a * 255);
        }

        /// <summary>
        /// Byte channels are stored unchanged. The Color conversions pick this overload because
        /// their A, R, G and B are bytes, so no rescaling happens.
        /// </summary>
        private PColor(byte a, byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator PColor(System.Windows.Media.Color c)
        {
            return new PColor(c.A, c.R, c.G, c.B);
        }

        public static implicit operator System.Windows.Media.Color(PColor c)
        {
            return System.Windows.Media.Color.FromArgb(c.a, c.r, c.g, c.b);
        }

        public static implicit operator System.Drawing.Color(PColor c)
        {
            return System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b);
        }

        public static implicit operator PColor(System.Drawing.Color c)
        {
            return new PColor(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Multiplies every channel, alpha included.
        /// </summary>
        public static PColor operator *(PColor c1, PColor c2)
        {
            return new PColor(c1.A * c2.A, c1.R * c2.R, c1.G * c2.G, c1.B * c2.B);
        }

        public static PColor operator +(PColor c1, PColor c2)
        {
            // Each channel sum is capped at 1: red 0.8 plus 0.4 gives 1, stored as 255.
            // Subtraction below floors each channel at 0 instead.
            return new PColor(Math.Min(c1.A + c2.A, 1f), Math.Min(c1.R + c2.R, 1f), Math.Min(c1.G + c2.G, 1f), Math.Min(c1.B + c2.B, 1f));
        }

        public static PColor operator -(PColor c1, PColor c2)
        {
            return new PColor(Math.Max(c1.A - c2.A, 0f), Math.Max(c1.R - c2.R, 0f), Math.Max(c1.G - c2.G, 0f), Math.Max(c1.B - c2.B, 0f));
        }

        /// <summary>
        /// Scales only R, G and B; alpha is kept.
        /// </summary>
        public static PColor operator *(PColor c, float s)
        {
            return new PColor(c.A, c.R * s, c.G * s, c.B * s);
        }

        public override string ToString()
        {
            // Prints the raw 0 to 255 bytes in R, G, B, A order.
            return string.Format("RGBA: {0},{1},{2},{3}", r, g, b, a);
        }
    }
}
