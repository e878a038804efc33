/*
 * Scene-independent helpers: chaining comparisons, random picks, and a Box-Muller normal sampler
 * driven by a caller-supplied System.Random. They also cover clamping, remaining-time arithmetic
 * in hours, and enum indexing and flag masks. RandomNormal keeps its cached second sample in this
 * class's own static field, separate from UnityUtils.
 */
using System;
using UnityEngine;
using UObject = UnityEngine.Object;
using Common;
using System.Linq;

namespace InGame.Utils
{
    static class Utils
    {
        static float? spare_RandomNormal;

        /// <summary>
        /// Tries each comparison in order and returns the first non-zero result; with none given,
        /// everything compares equal.
        /// </summary>
        public static Comparison<T> ChainedCompare<T>(params Comparison<T>[] comparisons)
        {
            return (a, b) => {
                foreach (var c in comparisons) {
                    var res = c(a, b);
                    if (res != 0)
                        return res;
                }
                return 0;
            };
        }

        /// <summary>
        /// rand.Next() is never negative, so the modulo is a valid index; an empty array returns
        /// default(T).
        /// </summary>
        public static T RandomDraw<T>(this T[] bucket, System.Random rand)
        {
            if(bucket.Length == 0)
                return default(T);
            return bucket [rand.Next() % bucket.Length];
        }


        // for when an approximate representation of a Gaussian probability distribution is sufficient.
        public static float RandomNormal(System.Random random, float stdDev = 1, float mean = 0)
        {
            // The cached sample may come from a pair drawn with a different Random instance passed
            // to an earlier call.
            if (spare_RandomNormal.HasValue) {
                var r = spare_RandomNormal.Value * stdDev + mean;
                spare_RandomNormal = null;
                return r;
            }
            float u, v, S;
            do {
                u = 2.0f * (float)random.NextDouble() - 1.0f;
                v = 2.0f * (float)random.NextDouble() - 1.0f;
                S = u * u + v * v;
            } while (S >= 1.0f || S == 0f);

            var fac = (float)System.Math.Sqrt(-2.0d * System.Math.Log(S) / S);
            spare_RandomNormal = v * fac;
            return u * fac * stdDev + mean;
        }

        /// <summary>
        /// Clamps to [-margin, margin]; for example, ClampMargin(5, 2) gives 2.
        /// </summary>
        public static float ClampMargin(float value, float margin)
        {
            return Clamp(value, -margin, margin);
        }

        public static float Clamp(float value, float inf, float sup)
        {
            // Min is applied before Max, so if inf exceeds sup the result is inf.
            return Math.Max(Math.Min(value, sup), inf);
        }

        public static TimeSpan GetRemainingTime(float duration, string timestamp, DateTime now)
        {
            // The timestamp string is parsed by Common.StringDate, and duration is in hours.
            var then = Common.StringDate.DateTime(timestamp);
            return GetRemainingTime(duration, then, now);
        }

        /// <summary>
        /// Negative once then plus duration hours has passed. Example: duration 1.5, then 10:00 and
        /// now 11:00 give 30 minutes.
        /// </summary>
        public static TimeSpan GetRemainingTime(float duration, DateTime then, DateTime now)
        {
            var deactivationTime = then.AddHours((double)duration);
            var remainingTime = deactivationTime.Subtract(now);
            return remainingTime;
        }

        /// <summary>
        /// The index wraps by modulo over the values from Enum.GetValues; for example, 5 in a
        /// three-value enum selects position 2.
        /// </summary>
        public static T NthEnum<T>(int index) where T : struct, IConvertible
        {
            var arr = Enum.GetValues(typeof(T));
            return (T)arr.GetValue(index % arr.Length);
        }

        /// <summary>
        /// ORs every defined value, cast to int, into a single mask.
        /// </summary>
        public static int AllFlags<T>()
            where T : struct, IConvertible
        {
            var ret = 0;
            foreach(var val in Enum.GetValues(typeof(T))) {
                ret |= (int)val;
            }
            return ret;
        }
        /// <summary>
        /// Same as AllFlags, but skips values equal to any in except.
        /// </summary>
        public static int AllFlagsBut<T>(params T[] except)
            where T : struct, IConvertible
        {
            var ret = 0;
            foreach(var val in Enum.GetValues(typeof(T))) {
                if (!except.Contains((T)val)) {
                    ret |= (int)val;
                }
            }
            return ret;
        }

    }
}
