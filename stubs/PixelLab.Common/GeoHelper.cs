// Stand-in for PixelLab.Common's GeoHelper, written from its callers.
namespace PixelLab.Common
{
    public static class GeoHelper
    {
        /// <summary>
        /// Whether the value is a usable coordinate: neither NaN nor infinite.
        /// </summary>
        public static bool IsValid(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
