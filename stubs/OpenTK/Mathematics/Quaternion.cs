// Stands in for OpenTK 4's Quaternion (OpenTK is not served by the package registry here),
// written from the game's calls. q1 * q2 is the Hamilton product: it rotates by q2, then q1.
using System.Runtime.InteropServices;

namespace OpenTK.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        // Rotations about X, then the new Y, then the newer Z (intrinsic), in radians:
        // the product qX * qY * qZ.
        public static Quaternion FromEulerAngles(float x, float y, float z)
        {
            float cx = MathF.Cos(x / 2), sx = MathF.Sin(x / 2);
            float cy = MathF.Cos(y / 2), sy = MathF.Sin(y / 2);
            float cz = MathF.Cos(z / 2), sz = MathF.Sin(z / 2);
            return new(sx * cy * cz + cx * sy * sz, cx * sy * cz - sx * cy * sz,
                cx * cy * sz + sx * sy * cz, cx * cy * cz - sx * sy * sz);
        }
        public static Quaternion FromEulerAngles(Vector3 angles) => FromEulerAngles(angles.X, angles.Y, angles.Z);

        public float Length => MathF.Sqrt(X * X + Y * Y + Z * Z + W * W);
        public Quaternion Normalized() { float s = 1f / Length; return new(X * s, Y * s, Z * s, W * s); }
        public Quaternion Inverted() { float s = 1f / (X * X + Y * Y + Z * Z + W * W); return new(-X * s, -Y * s, -Z * s, W * s); }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        // q * v * q^-1 for a unit quaternion.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.X, q.Y, q.Z);
            var t = 2 * Vector3.Cross(u, v);
            return v + q.W * t + Vector3.Cross(u, t);
        }

        public bool Equals(Quaternion o) => X == o.X && Y == o.Y && Z == o.Z && W == o.W;
        public override bool Equals(object obj) => obj is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => $"V: ({X}, {Y}, {Z}), W: {W}";
    }
}
