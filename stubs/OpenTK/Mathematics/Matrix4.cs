// Stands in for OpenTK 4's Matrix4 (OpenTK is not served by the package registry here), written
// from the game's calls. OpenTK's conventions: row vectors (v * M), translation in Row3, and
// a * b applies a first, then b. The 16 floats lie in Row0..Row3 order, so uploading with
// transpose = true gives GLSL the same matrix, used there as `vec4(p, 1) * m`.
using System.Runtime.InteropServices;

namespace OpenTK.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4 : IEquatable<Matrix4>
    {
        public Vector4 Row0, Row1, Row2, Row3;

        public Matrix4(Vector4 row0, Vector4 row1, Vector4 row2, Vector4 row3) { Row0 = row0; Row1 = row1; Row2 = row2; Row3 = row3; }

        public static readonly Matrix4 Identity = new(new(1, 0, 0, 0), new(0, 1, 0, 0), new(0, 0, 1, 0), new(0, 0, 0, 1));

        public static Matrix4 CreateTranslation(float x, float y, float z)
        {
            var m = Identity;
            m.Row3 = new Vector4(x, y, z, 1);
            return m;
        }
        public static Matrix4 CreateTranslation(Vector3 v) => CreateTranslation(v.X, v.Y, v.Z);

        public static Matrix4 CreateScale(float x, float y, float z) => new(new(x, 0, 0, 0), new(0, y, 0, 0), new(0, 0, z, 0), new(0, 0, 0, 1));
        public static Matrix4 CreateScale(float scale) => CreateScale(scale, scale, scale);
        public static Matrix4 CreateScale(Vector3 scale) => CreateScale(scale.X, scale.Y, scale.Z);

        // Counter-clockwise when looking down the axis towards the origin (right-handed).
        public static Matrix4 CreateRotationX(float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new(new(1, 0, 0, 0), new(0, c, s, 0), new(0, -s, c, 0), new(0, 0, 0, 1));
        }
        public static Matrix4 CreateRotationY(float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new(new(c, 0, -s, 0), new(0, 1, 0, 0), new(s, 0, c, 0), new(0, 0, 0, 1));
        }
        public static Matrix4 CreateRotationZ(float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return new(new(c, s, 0, 0), new(-s, c, 0, 0), new(0, 0, 1, 0), new(0, 0, 0, 1));
        }

        // v * CreateFromQuaternion(q) rotates v as q * v does.
        public static Matrix4 CreateFromQuaternion(Quaternion q)
        {
            q = q.Normalized();
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            return new(
                new(1 - 2 * (yy + zz), 2 * (xy + zw), 2 * (xz - yw), 0),
                new(2 * (xy - zw), 1 - 2 * (xx + zz), 2 * (yz + xw), 0),
                new(2 * (xz + yw), 2 * (yz - xw), 1 - 2 * (xx + yy), 0),
                new(0, 0, 0, 1));
        }

        // OpenGL's perspective projection: the camera looks down -Z, depth maps to -1..1.
        public static Matrix4 CreatePerspectiveFieldOfView(float fovy, float aspect, float depthNear, float depthFar)
        {
            // This stub checks no arguments, unlike OpenTK, which throws
            // ArgumentOutOfRangeException for a field of view outside (0, π], a non-positive
            // aspect or depth, or a depthNear that is not below depthFar. Here the float maths
            // just runs: aspect 0 puts infinity in Row0, and depthNear == depthFar makes range 0,
            // so Row2 and Row3 get infinities.
            float f = 1f / MathF.Tan(fovy / 2), range = depthNear - depthFar;
            return new(new(f / aspect, 0, 0, 0), new(0, f, 0, 0),
                new(0, 0, (depthFar + depthNear) / range, -1),
                new(0, 0, 2 * depthFar * depthNear / range, 0));
        }

        public static Matrix4 CreateOrthographicOffCenter(float left, float right, float bottom, float top, float depthNear, float depthFar)
        {
            float w = right - left, h = top - bottom, d = depthFar - depthNear;
            return new(new(2 / w, 0, 0, 0), new(0, 2 / h, 0, 0), new(0, 0, -2 / d, 0),
                new(-(right + left) / w, -(top + bottom) / h, -(depthFar + depthNear) / d, 1));
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var r = new Matrix4();
            var x = MemoryMarshal.CreateReadOnlySpan(ref a.Row0.X, 16);
            var y = MemoryMarshal.CreateReadOnlySpan(ref b.Row0.X, 16);
            var o = MemoryMarshal.CreateSpan(ref r.Row0.X, 16);
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    o[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
            return r;
        }

        public Matrix4 Inverted() { var m = this; m.Invert(); return m; }

        // Gauss-Jordan elimination with partial pivoting, in double precision.
        public void Invert()
        {
            var m = MemoryMarshal.CreateSpan(ref Row0.X, 16);
            Span<double> a = stackalloc double[32];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) { a[i * 8 + j] = m[i * 4 + j]; a[i * 8 + 4 + j] = i == j ? 1 : 0; }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 8 + c]) > Math.Abs(a[p * 8 + c])) p = r;
                if (a[p * 8 + c] == 0) throw new InvalidOperationException("Matrix is singular and cannot be inverted.");
                for (int k = 0; k < 8; k++) (a[c * 8 + k], a[p * 8 + k]) = (a[p * 8 + k], a[c * 8 + k]);
                double d = a[c * 8 + c];
                for (int k = 0; k < 8; k++) a[c * 8 + k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 8 + c];
                    for (int k = 0; k < 8; k++) a[r * 8 + k] -= f * a[c * 8 + k];
                }
            }
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) m[i * 4 + j] = (float)a[i * 8 + 4 + j];
        }

        public bool Equals(Matrix4 o) => Row0.Equals(o.Row0) && Row1.Equals(o.Row1) && Row2.Equals(o.Row2) && Row3.Equals(o.Row3);
        public override bool Equals(object obj) => obj is Matrix4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(Row0, Row1, Row2, Row3);
        public override string ToString() => $"{Row0}\n{Row1}\n{Row2}\n{Row3}";
    }
}
