// A stand-in for the XNA Framework's matrix, quaternion, ray, plane, MathHelper and Color: real
// math with XNA's conventions (row vectors, a * b applies a then b, right-handed), handed on to
// System.Numerics, which keeps the same conventions.
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24,
                                   M31, M32, M33, M34, M41, M42, M43, M44);
        }

        internal static Matrix From(N.Matrix4x4 m)
        {
            return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                              m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        public static Matrix Identity { get { return From(N.Matrix4x4.Identity); } }

        public static Matrix CreateScale(Vector3 scale)
        {
            return From(N.Matrix4x4.CreateScale(scale.ToNumerics()));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(N.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateFromQuaternion(Quaternion rotation)
        {
            return From(N.Matrix4x4.CreateFromQuaternion(rotation.ToNumerics()));
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return From(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        /// <summary>Right-handed, depth mapped to 0..1.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
        {
            return From(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane));
        }

        /// <summary>Right-handed: the camera looks down -Z of view space.</summary>
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            return From(N.Matrix4x4.CreateLookAt(position.ToNumerics(), target.ToNumerics(), up.ToNumerics()));
        }

        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4 result;
            N.Matrix4x4.Invert(matrix.ToNumerics(), out result);
            return From(result);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }
    }

    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal N.Quaternion ToNumerics()
        {
            return new N.Quaternion(X, Y, Z, W);
        }

        internal static Quaternion From(N.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return From(N.Quaternion.CreateFromAxisAngle(axis.ToNumerics(), angle));
        }

        /// <summary>The rotation a followed by the rotation b.</summary>
        public static Quaternion Concatenate(Quaternion a, Quaternion b)
        {
            return From(N.Quaternion.Concatenate(a.ToNumerics(), b.ToNumerics()));
        }

        public void Normalize()
        {
            this = From(N.Quaternion.Normalize(ToNumerics()));
        }

        /// <summary>The product a * b: the rotation b followed by the rotation a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return From(a.ToNumerics() * b.ToNumerics());
        }
    }

    /// <summary>
    /// Only a position and a direction in this stub, whereas XNA's Ray also has Intersects methods
    /// for planes, boxes and spheres.
    /// </summary>
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }
    }

    /// <summary>The points p with dot(Normal, p) + D = 0.</summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector4 value)
        {
            Normal = new Vector3(value.X, value.Y, value.Z);
            D = value.W;
        }
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return degrees * (float)(System.Math.PI / 180.0);
        }
    }

    /// <summary>
    /// Wraps a System.Drawing colour and offers only DarkSlateGray in this stub, unlike XNA's
    /// Color, which packs red, green, blue and alpha bytes and has many named colours and
    /// constructors.
    /// </summary>
    public struct Color
    {
        internal System.Drawing.Color m_color;

        private Color(System.Drawing.Color color)
        {
            m_color = color;
        }

        public static Color DarkSlateGray { get { return new Color(System.Drawing.Color.DarkSlateGray); } }
    }
}
