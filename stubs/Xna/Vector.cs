// Stand-in for XNA Framework 3.1 maths: Vector2, Vector3, Vector4 (only the members the game uses).
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }

        public float Length()
        {
            return ToNumerics().Length();
        }

        public static Vector3 Normalize(Vector3 value)
        {
            return From(SN.Vector3.Normalize(value.ToNumerics()));
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return SN.Vector3.Dot(a.ToNumerics(), b.ToNumerics());
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return From(SN.Vector3.Cross(a.ToNumerics(), b.ToNumerics()));
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount)
        {
            return From(SN.Vector3.Lerp(a.ToNumerics(), b.ToNumerics(), amount));
        }

        /// <summary> Transforms the point (row vector, w = 1) by the matrix: v * M. </summary>
        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return From(SN.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator /(Vector3 v, float s) { return new Vector3(v.X / s, v.Y / s, v.Z / s); }

        internal SN.Vector3 ToNumerics() { return new SN.Vector3(X, Y, Z); }
        internal static Vector3 From(SN.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 value, float w)
        {
            X = value.X;
            Y = value.Y;
            Z = value.Z;
            W = w;
        }

        /// <summary> Transforms the row vector by the matrix: v * M. </summary>
        public static Vector4 Transform(Vector4 vector, Matrix matrix)
        {
            return From(SN.Vector4.Transform(vector.ToNumerics(), matrix.ToNumerics()));
        }

        internal SN.Vector4 ToNumerics() { return new SN.Vector4(X, Y, Z, W); }
        internal static Vector4 From(SN.Vector4 v) { return new Vector4(v.X, v.Y, v.Z, v.W); }
    }
}
