/*
 * Turns each stroke into a list of converted dots, scaling force by maxForce. The outer sequence
 * is lazy and is built only when enumerated.
 */
using Neosmartpen.Net;
using SollaTroServer.Extensions;
using TelroFen;
using System.Collections.Generic;
using System.Linq;
using Dot = TelroFen.Dot;

namespace SollaTroServer
{
	internal static class StrokeExtensions
	{
		public static IEnumerable<List<Dot>> ToServiceDotList(this Stroke[] @this, int maxForce)
		{
			return @this.Select(s => s.Select(dot => dot.ToDot(maxForce))
						  .ToList());
		}
	}
}
