/*
 * Converts pen-library dots into page-address strings, combined coordinates and TelroFen dots
 * whose force is scaled against a maximum.
 */
using Neosmartpen.Net;

namespace SollaTroServer.Extensions
{
	public static class DotExtension
	{
		public static string ToPageAddress(this Dot dot)
		{
			return string.Join(".", dot.Section, dot.Owner, dot.Note, dot.Page);
		}

		/// <summary>
		/// Whole and fractional parts combine as hundredths: X 12 and Fx 34 give 1234.
		/// </summary>
		public static int GetX(this Dot dot) => (dot.X * 100) + dot.Fx;

		public static int GetY(this Dot dot) => (dot.Y * 100) + dot.Fy;

		public static TelroFen.Dot ToDot(this Dot dot, int maxForce)
		{
			var ret = new TelroFen.Dot(dot.Section, dot.Owner, dot.Note, dot.Page, dot.Timestamp, dot.X, dot.Y, dot.Fx,
				dot.Fy, (1.0f * dot.Force) / maxForce, (TelroFen.DotTypes) dot.DotType, dot.Color);

			if (TelroFen.Dot.TryToEvmetixPatternDot(ret, out var t))
				return t;

			return ret;
		}
	}
}
