// Stands in for the OpenSimplexNoise class the terrain generator was written against, which no
// package registry serves. Written fresh: seeded gradient noise (a shuffled permutation table
// picks a gradient at each lattice corner), smooth, in 2D and 3D, with values about -1..1.

namespace VoxelGame.Engine.Chunks.Generation.Noise
{
    public class OpenSimplexNoise
    {
        private readonly byte[] _perm = new byte[512];

        public OpenSimplexNoise(int seed)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
                table[i] = (byte)i;
            new Random(seed).Shuffle(table);
            // Doubled so corner lookups can add an offset without wrapping.
            for (int i = 0; i < 512; i++)
                _perm[i] = table[i & 255];
        }

        public double Evaluate(double x, double y)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            double xf = x - xi, yf = y - yi;
            int a = _perm[xi & 255] + (yi & 255), b = _perm[(xi + 1) & 255] + (yi & 255);
            double u = Fade(xf), v = Fade(yf);

            return Lerp(v,
                Lerp(u, Grad(_perm[a], xf, yf), Grad(_perm[b], xf - 1, yf)),
                Lerp(u, Grad(_perm[a + 1], xf, yf - 1), Grad(_perm[b + 1], xf - 1, yf - 1)));
        }

        public double Evaluate(double x, double y, double z)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y), zi = (int)Math.Floor(z);
            double xf = x - xi, yf = y - yi, zf = z - zi;
            int a = _perm[xi & 255] + (yi & 255), b = _perm[(xi + 1) & 255] + (yi & 255);
            int aa = _perm[a] + (zi & 255), ab = _perm[a + 1] + (zi & 255);
            int ba = _perm[b] + (zi & 255), bb = _perm[b + 1] + (zi & 255);
            double u = Fade(xf), v = Fade(yf), w = Fade(zf);

            return Lerp(w,
                Lerp(v,
                    Lerp(u, Grad(_perm[aa], xf, yf, zf), Grad(_perm[ba], xf - 1, yf, zf)),
                    Lerp(u, Grad(_perm[ab], xf, yf - 1, zf), Grad(_perm[bb], xf - 1, yf - 1, zf))),
                Lerp(v,
                    Lerp(u, Grad(_perm[aa + 1], xf, yf, zf - 1), Grad(_perm[ba + 1], xf - 1, yf, zf - 1)),
                    Lerp(u, Grad(_perm[ab + 1], xf, yf - 1, zf - 1), Grad(_perm[bb + 1], xf - 1, yf - 1, zf - 1))));
        }

        // 6t^5 - 15t^4 + 10t^3: flat at both ends, so the noise is smooth across cells.
        private static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);

        private static double Lerp(double t, double a, double b) => a + t * (b - a);

        // One of eight directions: the four axes and the four diagonals.
        private static double Grad(int hash, double x, double y) => (hash & 7) switch
        {
            0 => x + y,
            1 => -x + y,
            2 => x - y,
            3 => -x - y,
            4 => x,
            5 => -x,
            6 => y,
            _ => -y,
        };

        // One of the twelve cube edge directions (four repeated to fill sixteen).
        private static double Grad(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
