using System;
using System.Linq;
using UnityEngine;

namespace Gallanix
{
    /// <summary>
    /// Shared generator for the whole process. Every helper seeds it lazily, so calls made before
    /// Initialize still work. Re-initializing with the same seed replays the same draws if calls
    /// happen in the same order.
    /// </summary>
    public static class Nyx
    {
        public static System.Random random;
        public static bool initialized = false;

        /// <summary>
        /// Initializes the generator with a given seed.
        /// </summary>
        /// <param name="seed">Seed.</param>
        public static void Initialize(int seed, bool logSeed = false)
        {
            random = new System.Random(seed);
            if (logSeed)
            {
                Debug.LogFormat("Seed: {0}", seed);

            }
            initialized = true;
        }

        /// <summary>
        /// Initializes without a seed if the generator is not yet initialized.
        /// Although technically random, it uses the time since unix epoch and is not cryptographically secure.
        /// </summary>
        public static void InitializeIfNot()
        {
            if (!initialized)
            {
                // Seeds with seconds since the Unix epoch, so runs started within the same second
                // get the same sequence.
                Initialize((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        /// <summary>
        /// Gets a float between 0.0 and 1.0.
        /// </summary>
        public static float value
        {
            get
            {
                InitializeIfNot();
                // Scaled so that rounding to float never gives 1.
                return (float)(random.NextDouble() * 0.9999999);
            }
        }

        #region normal

        /// <summary>
        /// Generates a normally distributed float with the Box-Muller transforrm.
        /// </summary>
        /// <param name="mean">The value to return on average.</param>
        /// <param name="stdDev">Standard deviation.</param>
        public static float Normal(float mean = 0, float stdDev = 1)
        {
            InitializeIfNot();
            // NextDouble lies in [0, 1), so 1 - value lies in (0, 1] and Math.Log is never given
            // zero.
            float rand1 = 1 - value;
            float rand2 = 1 - value;
            float res = (float)(Math.Sqrt(-2.0 * Math.Log(rand1)) *
            Math.Sin(2.0 * Math.PI * rand2));
            return mean + stdDev * res;
        }

        /// <summary>
        /// Generates a normally distributed integer with the Box-Muller transforrm.
        /// </summary>
        /// <param name="mean">Mean, an integer.</param>
        /// <param name="stdDev">Std dev.</param>
        public static int IntNormal(int mean = 0, int stdDev = 5)
        {
            InitializeIfNot();
            float rand1 = 1 - value;
            float rand2 = 1 - value;
            float res = (float)(Math.Sqrt(-2.0 * Math.Log(rand1)) *
            Math.Sin(2.0 * Math.PI * rand2));
            // Floor rounds toward negative infinity. With mean 0 and stdDev 5, a res of -0.1 gives
            // -0.5 and returns -1, not 0.
            return (int)Math.Floor(mean + stdDev * res);
        }
        #endregion

        #region simple randoms
        /// <summary>
        /// Random float in range [min, max).
        /// </summary>
        public static float Range(float min, float max)
        {
            InitializeIfNot();
            // Scales the unit draw into the span. For example, value 0.25 with Range(2f, 4f) gives
            // 2.5.
            return value * (max - min) + min;
        }

        /// <summary>
        /// Random int in range [min, max).
        /// </summary>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Maximum.</param>
        public static int Range(int min, int max)
        {
            InitializeIfNot();
            // Flooring the draw, scaled in double so it never rounds up to max, makes max exclusive, so
            // Range(3, 6) yields 3, 4 or 5. Negative bounds floor downward, so Range(-2, 0) yields -2 or -1.
            return (int)Math.Floor((double)value * (max - min) + min);
        }

        /// <summary>
        /// Random Vector2 in the unit circle.
        /// </summary>
        /// <value>The inside unit circle.</value>
        public static Vector2 InsideUnitCircle
        {
            get
            {
                InitializeIfNot();
                float angle = Mathf.PI * 2 * value;
                // The sum of two uniform draws, folded back at 1, has a density that rises
                // linearly with length. That matches how ring area grows, so points stay even over
                // the disc. For example, 0.7 + 0.6 = 1.3 folds back to 0.7.
                float sum = value + value;
                float length = sum > 1.0f ? 2f - sum : sum;
                return new Vector2((float)(length * Math.Cos(angle)), (float)(length * Math.Sin(angle)));
            }
        }

        /// <summary>
        /// Random Vector2 in a circle of radius.
        /// </summary>
        /// <param name="radius">Radius of the circle.</param>
        public static Vector2 InsideCircle(float radius)
        {
            InitializeIfNot();
            return InsideUnitCircle * radius;
        }

        /// <summary>
        /// Random Vector3 in the Z=0 unit circle.
        /// </summary>
        /// <value>The inside unit circle.</value>
        public static Vector3 InsideUnitCircleV3
        {
            get
            {
                InitializeIfNot();
                var v2 = InsideUnitCircle;
                return new Vector3(v2.x, v2.y, 0.0f);
            }
        }

        /// <summary>
        /// Random V3 in a circle at Z=0 of radius.
        /// </summary>
        /// <param name="radius">Radius.</param>
        public static Vector3 InsideCircleV3(float radius)
        {
            InitializeIfNot();
            return InsideUnitCircleV3 * radius;
        }

        /// <summary>
        /// Random V2 on the unit circle.
        /// </summary>
        /// <value>The on unit circle.</value>
        public static Vector2 OnUnitCircle
        {
            get
            {
                InitializeIfNot();
                return InsideUnitCircle.normalized;
            }
        }

        /// <summary>
        /// Random Vector2 on a circle of radius.
        /// </summary>
        /// <param name="radius">The radius.</param>
        public static Vector2 OnCircle(float radius)
        {
            InitializeIfNot();
            return OnUnitCircle * radius;
        }

        /// <summary>
        /// Random V3 on a unit circle.
        /// </summary>
        /// <value>The on unit circle.</value>
        public static Vector3 OnUnitCircleV3
        {
            get
            {
                InitializeIfNot();
                return InsideUnitCircleV3.normalized;
            }
        }

        /// <summary>
        /// Random Vector3 on a circle of radius.
        /// </summary>
        /// <param name="radius">The radius.</param>
        public static Vector3 OnCircleV3(float radius)
        {
            InitializeIfNot();
            return OnUnitCircleV3 * radius;
        }

        /// <summary>
        /// Random Vector3 uniformly distributed inside a ball of radius r.
        /// </summary>
        /// <param name="radius">Radius.</param>
        public static Vector3 InsideSphere(float radius)
        {
            InitializeIfNot();
            // Three independent normals point in a direction that is uniform over the sphere once
            // divided by their magnitude.
            float x1 = Normal();
            float x2 = Normal();
            float x3 = Normal();

            Vector3 unitSphere = new Vector3(x1, x2, x3);
            // Taking the cube root of a uniform draw spreads points evenly by volume; 0.3333f
            // approximates 1/3. For example, value 0.125 lands at about half the radius.
            float lambda = radius * Mathf.Pow(value, 0.3333f);
            float magnitude = Mathf.Sqrt(x1 * x1 + x2 * x2 + x3 * x3);
            return lambda / magnitude * unitSphere;
        }

        /// <summary>
        /// Random Vector3 uniformly distributed within the unit ball.
        /// </summary>
        /// <value>The inside unit sphere.</value>
        public static Vector3 InsideUnitSphere
        {
            get
            {
                InitializeIfNot();
                return Nyx.InsideSphere(1f);
            }
        }

        /// <summary>
        /// Gets a random Vector3 on a unit sphere.
        /// </summary>
        /// <value>On unit sphere.</value>
        public static Vector3 OnUnitSphere
        {
            get
            {
                InitializeIfNot();
                return InsideUnitSphere.normalized;
            }
        }

        /// <summary>
        /// Gets a random Vector3 on a sphere of radius.
        /// </summary>
        /// <param name="radius">Radius.</param>
        public static Vector3 OnSphere(float radius)
        {
            InitializeIfNot();
            return OnUnitSphere * radius;
        }
        #endregion
#region list operations
        public static System.Collections.Generic.List<T> Shuffle<T>(
          this System.Collections.Generic.List<T> l)
        {
            // OrderBy with a random key builds a new shuffled list and leaves the input in its
            // original order.
            return l.OrderBy(x => Nyx.value).ToList();
        }

        public static T[] Shuffle<T>(
          this T[] a)
        {
            return a.OrderBy(x => Nyx.value).ToArray();
        }

        public static T Choice<T>(this System.Collections.Generic.List<T> l)
        {
            InitializeIfNot();
            // An empty list throws, because Range(0, 0) returns 0 and index 0 is out of range.
            return l[Nyx.Range(0,l.Count)];

        }

        public static T Choice<T>(this T[] a)
        {
            InitializeIfNot();
            return a[Nyx.Range(0, a.Length)];
        }

        /// <summary>
        /// Retrieves a random UnityEngine.Object from a list of weighted objects.
        /// </summary>
        /// <returns>The weighted object.</returns>
        public static UnityEngine.Object WeightedChoice(
          this System.Collections.Generic.List<WeightedRandomObject> wrl)
        {
            InitializeIfNot();
            int totalWeight = 0;
            foreach (WeightedRandomObject wro in wrl)
            {
                totalWeight += wro.weight;

            }
            // ind is in [1, total]. With weights 2 and 3, an ind of 1–2 picks the first entry and
            // 3–5 picks the second. Zero-weight entries are never picked.
            int ind = Nyx.Range(1, totalWeight + 1);
            int runningWeight = 0;
            foreach (WeightedRandomObject wr in wrl)
            {
                runningWeight += wr.weight;
                if (ind <= runningWeight)
                {
                    return wr.value;
                }
            }
            // Reached when the list is empty or all weights are zero, because ind is then 1 and no
            // running total reaches it.
            return null;
        }

        #endregion

    }
}
