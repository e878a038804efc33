/*
 * Turns a duration into a whole cost by rounding multiplier × seconds^exponent up, so 10 s at
 * multiplier 1.5 and exponent 1 costs 15, and zero or negative time costs nothing.
 */
using System;

namespace Model
{
    public static class Economy
    {
        public static int Cost(int seconds, float multiplier, float exponent)
        {
            if (seconds <= 0) return 0;
            return (int)Math.Ceiling(multiplier * Math.Pow(seconds, exponent));
        }
    }
}
