// Stands in for OpenTK 4's vector types (OpenTK is not served by the package registry here).
// Written from the game's calls: only the members it uses. Fields are public, as in OpenTK.
using System.Runtime.InteropServices;

namespace OpenTK.Mathematics
{
    /// <summary>
    /// Unlike OpenTK's Vector2, this stub defines no == or != operator, so comparing two values
    /// takes Equals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static readonly Vector2 Zero = new(0, 0);
        public static readonly Vector2 One = new(1, 1);
        public static readonly Vector2 UnitX = new(1, 0);
        public static readonly Vector2 UnitY = new(0, 1);

        public float Length => MathF.Sqrt(X * X + Y * Y);
        public Vector2 Normalized() { var v = this; v.Normalize(); return v; }
        public void Normalize() { float s = 1f / Length; X *= s; Y *= s; }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator *(Vector2 a, float s) => new(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => new(a.X * s, a.Y * s);
        public static Vector2 operator /(Vector2 a, float s) => new(a.X / s, a.Y / s);

        public static explicit operator Vector2i(Vector2 v) => new((int)v.X, (int)v.Y);

        public bool Equals(Vector2 o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        /// <summary>
        /// Parts are always joined by a comma and a space, whereas OpenTK uses the current
        /// culture's list separator; the same holds for every ToString in this file.
        /// </summary>
        public override string ToString() => $"({X}, {Y})";
    }

    /// <summary>
    /// As with Vector2, == and != are missing here, though OpenTK's Vector3 has them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static readonly Vector3 Zero = new(0, 0, 0);
        public static readonly Vector3 One = new(1, 1, 1);
        public static readonly Vector3 UnitX = new(1, 0, 0);
        public static readonly Vector3 UnitY = new(0, 1, 0);
        public static readonly Vector3 UnitZ = new(0, 0, 1);

        public Vector2 Xz { get => new(X, Z); set { X = value.X; Z = value.Y; } }

        public float Length => MathF.Sqrt(X * X + Y * Y + Z * Z);
        public float LengthSquared => X * X + Y * Y + Z * Z;
        public Vector3 Normalized() { var v = this; v.Normalize(); return v; }
        public void Normalize() { float s = 1f / Length; X *= s; Y *= s; Z *= s; }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length;
        public static float DistanceSquared(Vector3 a, Vector3 b) => (a - b).LengthSquared;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3 a) => new(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator /(Vector3 a, float s) => new(a.X / s, a.Y / s, a.Z / s);

        public static explicit operator Vector3d(Vector3 v) => new(v.X, v.Y, v.Z);

        public bool Equals(Vector3 o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>
    /// Vector4, Vector2i and Vector3d also lack the == and != operators that OpenTK defines; in
    /// this file only Vector3i has them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static readonly Vector4 Zero = new(0, 0, 0, 0);

        public bool Equals(Vector4 o) => X == o.X && Y == o.Y && Z == o.Z && W == o.W;
        public override bool Equals(object obj) => obj is Vector4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2i : IEquatable<Vector2i>
    {
        public int X, Y;

        public Vector2i(int x, int y) { X = x; Y = y; }

        public static readonly Vector2i Zero = new(0, 0);
        public static readonly Vector2i One = new(1, 1);

        public static Vector2i operator *(Vector2i a, int s) => new(a.X * s, a.Y * s);
        public static Vector2i operator /(Vector2i a, int s) => new(a.X / s, a.Y / s);

        public static implicit operator Vector2(Vector2i v) => new(v.X, v.Y);

        public bool Equals(Vector2i o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Vector2i v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3i : IEquatable<Vector3i>
    {
        public int X, Y, Z;

        public Vector3i(int x, int y, int z) { X = x; Y = y; Z = z; }

        public static readonly Vector3i Zero = new(0, 0, 0);
        public static readonly Vector3i UnitX = new(1, 0, 0);
        public static readonly Vector3i UnitY = new(0, 1, 0);
        public static readonly Vector3i UnitZ = new(0, 0, 1);

        public Vector3 ToVector3() => new(X, Y, Z);

        public static Vector3i operator +(Vector3i a, Vector3i b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3i operator -(Vector3i a, Vector3i b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3i operator -(Vector3i a) => new(-a.X, -a.Y, -a.Z);
        public static Vector3i operator *(Vector3i a, int s) => new(a.X * s, a.Y * s, a.Z * s);
        public static Vector3i operator /(Vector3i a, int s) => new(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3i a, Vector3i b) => a.Equals(b);
        public static bool operator !=(Vector3i a, Vector3i b) => !a.Equals(b);

        public static implicit operator Vector3(Vector3i v) => new(v.X, v.Y, v.Z);

        public bool Equals(Vector3i o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vector3i v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d operator *(Vector3d a, double s) => new(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator /(Vector3d a, double s) => new(a.X / s, a.Y / s, a.Z / s);

        public static explicit operator Vector3(Vector3d v) => new((float)v.X, (float)v.Y, (float)v.Z);

        public bool Equals(Vector3d o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
