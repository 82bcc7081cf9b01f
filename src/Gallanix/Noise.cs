using System.Linq;
using UnityEngine;

namespace Gallanix
{
    /// <summary>
    /// Gradient (Perlin) noise: smooth, 0 on every lattice point, roughly -1..1, and always the same
    /// for the same input, since the permutation table comes from a fixed seed.
    /// </summary>
    public static class Noise
    {
        static readonly int[] perm = MakeTable();

        static int[] MakeTable()
        {
            System.Random r = new System.Random(1337);
            int[] p = Enumerable.Range(0, 256).OrderBy(i => r.Next()).ToArray();
            return p.Concat(p).ToArray();
        }

        /// <summary>
        /// The z = 0 slice of the 3D noise, which is itself 2D gradient noise.
        /// </summary>
        public static float Perlin2D(float x, float y, float frequency)
        {
            return Perlin3D(x, y, 0, frequency);
        }

        public static float Perlin3D(float x, float y, float z, float frequency)
        {
            x *= frequency;
            y *= frequency;
            z *= frequency;
            int xi = Mathf.FloorToInt(x), yi = Mathf.FloorToInt(y), zi = Mathf.FloorToInt(z);
            x -= xi;
            y -= yi;
            z -= zi;
            xi &= 255;
            yi &= 255;
            zi &= 255;
            float u = Fade(x), v = Fade(y), w = Fade(z);
            int a = perm[xi] + yi, aa = perm[a] + zi, ab = perm[a + 1] + zi;
            int b = perm[xi + 1] + yi, ba = perm[b] + zi, bb = perm[b + 1] + zi;
            return Mathf.Lerp(Mathf.Lerp(Mathf.Lerp(Grad(perm[aa], x, y, z), Grad(perm[ba], x - 1, y, z), u),
                                         Mathf.Lerp(Grad(perm[ab], x, y - 1, z), Grad(perm[bb], x - 1, y - 1, z), u), v),
                              Mathf.Lerp(Mathf.Lerp(Grad(perm[aa + 1], x, y, z - 1), Grad(perm[ba + 1], x - 1, y, z - 1), u),
                                         Mathf.Lerp(Grad(perm[ab + 1], x, y - 1, z - 1), Grad(perm[bb + 1], x - 1, y - 1, z - 1), u), v), w);
        }

        static float Fade(float t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        /// <summary>
        /// Dot product with one of the twelve cube-edge gradients, picked by the hash.
        /// </summary>
        static float Grad(int hash, float x, float y, float z)
        {
            int h = hash & 15;
            float u = h < 8 ? x : y;
            float v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
