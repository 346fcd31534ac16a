// Stands in for OpenTK 4's Color4, Box3 and MathHelper (OpenTK is not served by the
// package registry here), written from the game's calls.
using System.Runtime.InteropServices;

namespace OpenTK.Mathematics
{
    /// <summary>
    /// No == or != operator is defined here, unlike OpenTK's Color4, so comparisons go through
    /// Equals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color4 : IEquatable<Color4>
    {
        public float R, G, B, A;

        public Color4(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public Color4(byte r, byte g, byte b, byte a) { R = r / 255f; G = g / 255f; B = b / 255f; A = a / 255f; }

        public static Color4 White => new(255, 255, 255, 255);
        public static Color4 Black => new(0, 0, 0, 255);
        public static Color4 Gray => new(128, 128, 128, 255);
        public static Color4 Red => new(255, 0, 0, 255);

        public bool Equals(Color4 o) => R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color4 c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => $"{{(R, G, B, A) = ({R}, {G}, {B}, {A})}}";
    }

    // An axis-aligned box; the constructor sorts the two corners into Min and Max.
    public struct Box3
    {
        public Vector3 Min, Max;

        public Box3(Vector3 min, Vector3 max)
        {
            Min = new Vector3(MathF.Min(min.X, max.X), MathF.Min(min.Y, max.Y), MathF.Min(min.Z, max.Z));
            Max = new Vector3(MathF.Max(min.X, max.X), MathF.Max(min.Y, max.Y), MathF.Max(min.Z, max.Z));
        }

        public Box3 Translated(Vector3 distance) => new(Min + distance, Max + distance);

        public override string ToString() => $"{Min} - {Max}";
    }

    /// <summary>
    /// ApproximatelyEquivalent here gives false for two equal infinities, because their difference
    /// is NaN; OpenTK's version returns true first whenever a == b.
    /// </summary>
    public static class MathHelper
    {
        public static float DegreesToRadians(float degrees) => degrees * (MathF.PI / 180f);

        public static float Lerp(float start, float end, float t) => start + (end - start) * t;
        public static float Clamp(float n, float min, float max) => Math.Max(Math.Min(n, max), min);
        public static int Clamp(int n, int min, int max) => Math.Max(Math.Min(n, max), min);

        // True when a and b differ by at most the tolerance.
        public static bool ApproximatelyEquivalent(float a, float b, float tolerance) => Math.Abs(a - b) <= tolerance;

        public static float Abs(float n) => Math.Abs(n);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static double Sin(double radians) => Math.Sin(radians);
        public static double Cos(double radians) => Math.Cos(radians);
        public static double Floor(double n) => Math.Floor(n);
        public static double Round(double n) => Math.Round(n);
        public static double Log2(double n) => Math.Log2(n);
    }
}
