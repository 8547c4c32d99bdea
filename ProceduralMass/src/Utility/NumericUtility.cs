using System;
using ProceduralMass.Common;

namespace ProceduralMass.Utility
{
    public static class NumericUtility
    {
        /// <summary>
        /// Rounds a length to the digits of Settings.NumericThreshold plus Settings.RoundMoreDigits;
        /// with 0.0001 and 1 that is 5 decimals.
        /// </summary>
        public static float RoundValue(float value)
        {
            return Round(value, Settings.NumericThreshold, Settings.RoundMoreDigits);
        }

        /// <summary>
        /// Rounds an angle to the digits of Settings.NumericAngleThreshold plus
        /// Settings.RoundAngleMoreDigits; with 0.01 and 3 that is 5 decimals.
        /// </summary>
        public static float RoundAngle(float value)
        {
            return Round(value, Settings.NumericAngleThreshold, Settings.RoundAngleMoreDigits);
        }

        private static float Round(float value, float threshold, int moreDigits)
        {
            int digits = (int)Math.Round(-Math.Log10(threshold)) + moreDigits;
            return (float)Math.Round(value, Math.Max(0, Math.Min(15, digits)));
        }
    }
}
