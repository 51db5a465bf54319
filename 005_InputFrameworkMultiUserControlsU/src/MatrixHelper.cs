using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class MatrixHelper
    {
        /// <summary>
        /// The stylus point moved by the matrix; pressure and the other properties stay.
        /// </summary>
        public static StylusPoint Transform(Matrix matrix, StylusPoint stylusPoint)
        {
            Point p = matrix.Transform(new Point(stylusPoint.X, stylusPoint.Y));
            StylusPoint result = stylusPoint;
            result.X = p.X;
            result.Y = p.Y;
            return result;
        }

        /// <summary>
        /// The factor by which the matrix scales lengths: the square root of the area scale, so
        /// rotation and mirroring do not count.
        /// </summary>
        public static double GetScaleFactor(this Matrix matrix)
        {
            return Math.Sqrt(Math.Abs(matrix.Determinant));
        }

        /// <summary>
        /// The factor by which the transform scales lengths.
        /// </summary>
        public static double GetScaleFactor(this Transform transform)
        {
            return transform.Value.GetScaleFactor();
        }

        /// <summary>
        /// How far the matrix moves the origin.
        /// </summary>
        public static Vector GetTranslationOffset(this Matrix matrix)
        {
            return new Vector(matrix.OffsetX, matrix.OffsetY);
        }

        public static Matrix CreateTranslation(Vector offset)
        {
            return CreateTranslation(offset.X, offset.Y);
        }

        public static Matrix CreateTranslation(double offsetX, double offsetY)
        {
            return new Matrix(1, 0, 0, 1, offsetX, offsetY);
        }

        /// <summary>
        /// The translation part of the matrix alone.
        /// </summary>
        public static Matrix ExtractTranslationMatrix(Matrix matrix)
        {
            return CreateTranslation(matrix.OffsetX, matrix.OffsetY);
        }
    }
}
