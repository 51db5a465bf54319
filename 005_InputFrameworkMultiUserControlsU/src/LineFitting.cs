using System;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class LineFitting
    {
        /// <summary>
        /// A straight line in the form a*x + b*y + c = 0 with a² + b² = 1, through two points.
        /// </summary>
        public class AlgebraicLine
        {
            public AlgebraicLine(double x1, double y1, double x2, double y2)
            {
                double a = y2 - y1;
                double b = x1 - x2;
                double length = Math.Sqrt(a * a + b * b);
                if (length == 0)
                {
                    throw new ArgumentException("A line needs two different points.");
                }

                this.A = a / length;
                this.B = b / length;
                this.C = -(this.A * x1 + this.B * y1);
            }

            public double A { get; }

            public double B { get; }

            public double C { get; }

            /// <summary>
            /// Signed distance of the point from the (endless) line: positive on one side,
            /// negative on the other, 0 on the line.
            /// </summary>
            public double Distance(Point p)
            {
                return this.A * p.X + this.B * p.Y + this.C;
            }
        }
    }
}
