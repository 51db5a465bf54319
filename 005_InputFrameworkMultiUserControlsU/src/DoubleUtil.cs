using System;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class DoubleUtil
    {
        /// <summary>
        /// Values closer than this count as the same.
        /// </summary>
        public const double DefaultTolerance = 1e-9;

        /// <summary>
        /// Neither NaN nor infinite.
        /// </summary>
        public static bool IsValidNumber(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Neither NaN nor infinite nor (approximately) zero, so it can be divided by.
        /// </summary>
        public static bool IsValidNumberAndNotZero(this double value)
        {
            return IsValidNumber(value) && !IsApproximatelyTheSame(value, 0);
        }

        /// <summary>
        /// Neither NaN nor infinite.
        /// </summary>
        public static bool IsValid(this double value)
        {
            return IsValidNumber(value);
        }

        /// <summary>
        /// Approximately 1.
        /// </summary>
        public static bool IsOne(this double value)
        {
            return IsApproximatelyTheSame(value, 1);
        }

        /// <summary>
        /// The value, or the default when it is NaN or infinite.
        /// </summary>
        public static double IfNotValidDefaultTo(this double value, double defaultValue)
        {
            return IsValidNumber(value) ? value : defaultValue;
        }

        public static bool IsApproximatelyTheSame(double value1, double value2, double tolerance = DefaultTolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }
    }
}
