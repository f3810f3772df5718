/*
 * Converts Celsius to Fahrenheit (25 gives 77) and compares doubles within a tolerance of 0.00001
 * by default; the test is strict, so a difference equal to the tolerance counts as unequal.
 */
using System;

namespace MIVOTO.Core.Extensions
{
    public static class FloatExtensions
    {
        public static float ToDegreesF(this float c)
        {
            return (1.8F* c + 32);
        }

        public static bool IsApproximatelyEqualTo(this double initialValue, double value)
        {
           return initialValue.IsApproximatelyEqualTo(value, 0.00001);
        }

        public static bool IsApproximatelyEqualTo(this double initialValue, double value, double maximumDifferenceAllowed)
        {
            return Math.Abs(initialValue - value) < maximumDifferenceAllowed;
        }
    }
}
