// A stand-in for the XNA Framework's vectors: real math with XNA's conventions, handed on to
// System.Numerics, with the public fields that BoxEdit3D assigns and serializes.
using N = System.Numerics;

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

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public void Normalize()
        {
            float length = Length();
            X /= length;
            Y /= length;
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }
    }

    /// <summary>
    /// Has no Length, Normalize or Distance in this stub, unlike XNA's Vector3.
    /// </summary>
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
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }

        internal N.Vector3 ToNumerics()
        {
            return new N.Vector3(X, Y, Z);
        }

        internal static Vector3 From(N.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        /// <summary>Row vector times matrix, with the translation row.</summary>
        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return From(N.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()));
        }

        /// <summary>Row vector times matrix, without the translation row.</summary>
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return From(N.Vector3.TransformNormal(normal.ToNumerics(), matrix.ToNumerics()));
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return From(N.Vector3.Cross(a.ToNumerics(), b.ToNumerics()));
        }

        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result)
        {
            result = Cross(a, b);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static void Dot(ref Vector3 a, ref Vector3 b, out float result)
        {
            result = Dot(a, b);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        /// <summary>Component-wise product.</summary>
        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }

        public static Vector3 operator *(Vector3 v, float factor)
        {
            return new Vector3(v.X * factor, v.Y * factor, v.Z * factor);
        }

        public static Vector3 operator *(float factor, Vector3 v)
        {
            return v * factor;
        }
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

        public static Vector4 Transform(Vector4 vector, Matrix matrix)
        {
            N.Vector4 v = N.Vector4.Transform(new N.Vector4(vector.X, vector.Y, vector.Z, vector.W), matrix.ToNumerics());
            return new Vector4(v.X, v.Y, v.Z, v.W);
        }

        public static Vector4 operator /(Vector4 v, float divider)
        {
            return new Vector4(v.X / divider, v.Y / divider, v.Z / divider, v.W / divider);
        }
    }
}
