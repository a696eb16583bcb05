// Stand-in for XNA Framework 3.1 maths: Matrix, Plane, BoundingSphere, MathHelper (only the members the game uses).
using System;
using System.Runtime.CompilerServices;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Row-major 4x4 matrix with XNA's conventions: row vectors (v' = v * M), translation in M41..M43,
    /// right-handed. System.Numerics.Matrix4x4 uses the same conventions and the same field order.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return From(SN.Matrix4x4.Identity); } }

        public Vector3 Right { get { return new Vector3(M11, M12, M13); } }
        public Vector3 Down { get { return new Vector3(-M21, -M22, -M23); } }
        public Vector3 Backward { get { return new Vector3(M31, M32, M33); } }
        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            return From(SN.Matrix4x4.CreateTranslation(x, y, z));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(SN.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateRotationX(float radians)
        {
            return From(SN.Matrix4x4.CreateRotationX(radians));
        }

        /// <summary> Rotation about a unit-length axis. </summary>
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return From(SN.Matrix4x4.CreateFromAxisAngle(axis.ToNumerics(), angle));
        }

        /// <summary> Yaw about Y, pitch about X, roll about Z (applied roll, then pitch, then yaw). </summary>
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return From(SN.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(SN.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(SN.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            return From(SN.Matrix4x4.CreateOrthographic(width, height, zNearPlane, zFarPlane));
        }

        /// <summary> Reflection through the plane (which is normalized first, as XNA does). </summary>
        public static Matrix CreateReflection(Plane value)
        {
            return From(SN.Matrix4x4.CreateReflection(value.ToNumerics()));
        }

        /// <summary> Inverse of the matrix; NaNs if it is singular. </summary>
        public static Matrix Invert(Matrix matrix)
        {
            SN.Matrix4x4 result;
            SN.Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return From(result);
        }

        public static Matrix Transpose(Matrix matrix)
        {
            return From(SN.Matrix4x4.Transpose(matrix.ToNumerics()));
        }

        public static void Multiply(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            result = From(matrix1.ToNumerics() * matrix2.ToNumerics());
        }

        /// <summary> a * b applies a first, then b. </summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }

        // Same 16 floats in the same order as System.Numerics.Matrix4x4.
        internal SN.Matrix4x4 ToNumerics() { return Unsafe.BitCast<Matrix, SN.Matrix4x4>(this); }
        internal static Matrix From(SN.Matrix4x4 m) { return Unsafe.BitCast<SN.Matrix4x4, Matrix>(m); }
    }

    /// <summary> The plane Normal . p + D = 0. </summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        /// <summary> Plane through three points; normal = normalize(cross(b - a, c - a)). </summary>
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            this = From(SN.Plane.CreateFromVertices(point1.ToNumerics(), point2.ToNumerics(), point3.ToNumerics()));
        }

        public Plane(Vector4 value)
        {
            Normal = new Vector3(value.X, value.Y, value.Z);
            D = value.W;
        }

        public float DotNormal(Vector3 value)
        {
            return Vector3.Dot(Normal, value);
        }

        internal SN.Plane ToNumerics() { return new SN.Plane(Normal.ToNumerics(), D); }
        internal static Plane From(SN.Plane p) { return new Plane { Normal = Vector3.From(p.Normal), D = p.D }; }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary> The smallest sphere containing both spheres. </summary>
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius)
                return original;
            if (distance + original.Radius <= additional.Radius)
                return additional;
            float radius = (distance + original.Radius + additional.Radius) / 2;
            return new BoundingSphere(original.Center + offset * ((radius - original.Radius) / distance), radius);
        }
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float TwoPi = MathF.PI * 2;
        public const float PiOver2 = MathF.PI / 2;

        public static float ToRadians(float degrees)
        {
            return degrees * (MathF.PI / 180);
        }
    }
}
