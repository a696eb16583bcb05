// Stand-in for XNA Framework 3.1 maths: Color (only the members the game uses).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary> 8-bit RGBA colour, 4 bytes. </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        /// <summary> Opaque colour from 0..255 components (bytes or ints; ints are clamped). </summary>
        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = ClampByte(r);
            G = ClampByte(g);
            B = ClampByte(b);
            A = ClampByte(a);
        }

        /// <summary> The colour's rgb with a new alpha. </summary>
        public Color(Color rgb, byte a)
        {
            this = rgb;
            A = a;
        }

        /// <summary> The colour's rgb with a new alpha given as 0..1. </summary>
        public Color(Color rgb, float alpha)
        {
            this = rgb;
            A = UnitToByte(alpha);
        }

        /// <summary> Opaque colour from 0..1 components. </summary>
        public Color(Vector3 rgb)
        {
            R = UnitToByte(rgb.X);
            G = UnitToByte(rgb.Y);
            B = UnitToByte(rgb.Z);
            A = 255;
        }

        /// <summary> The rgb as 0..1 floats. </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }

        static byte ClampByte(int value)
        {
            return (byte)Math.Clamp(value, 0, 255);
        }

        static byte UnitToByte(float value)
        {
            return (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }
}
