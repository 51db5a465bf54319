using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;
using Qualadex.ViewModel;
using System.Windows.Media;

namespace Qualadex.UndoRedo.Operations
{
    public class StrokeTransformationOperation : Operation, IStrokeOperation, ITransformationOperation
    {
        #region Constructors

        public StrokeTransformationOperation(InteractingUser owner, Matrix beginTransformation, Matrix endTransformation, SimpleStrokeModel stroke) : base(owner)
        {
            BeginTransformation = beginTransformation;
            EndTransformation = endTransformation;
            Stroke = stroke;
            OperationType = "Stroke";
        }
        #endregion

        #region Properties

        public Matrix BeginTransformation { get; set; }

        public Matrix EndTransformation { get; set; }

        public SimpleStrokeModel Stroke { get; }
        #endregion

        #region Overrides
        /// <summary>
        /// Both matrices are inverted and IsInverse is flipped, so Execute switches from Append to
        /// Prepend. For example, Begin = translate(10,0) and End = translate(30,0) moves the stroke
        /// +20. The inverse uses translate(-10,0) and translate(-30,0), which gives a move of -20.
        /// </summary>
        public override Operation Inverse()
        {
            StrokeTransformationOperation result = (StrokeTransformationOperation)Clone();

            Matrix beginTransInvert = result.BeginTransformation;
            // Matrix is a struct, so Invert changes only this local copy and the result must be
            // assigned back. Invert throws if the matrix is not invertible.
            beginTransInvert.Invert();
            result.BeginTransformation = beginTransInvert;

            beginTransInvert = result.EndTransformation;
            beginTransInvert.Invert();
            result.EndTransformation = beginTransInvert;
            result.IsInverse = !result.IsInverse;
            return result;
        }

        /// <summary>
		/// Transforms the stroke according to the given transformation.
		/// </summary>
        public override void Execute()
        {
            Matrix inverseBeginTransformation = BeginTransformation;
            inverseBeginTransformation.Invert();
            if (!IsInverse)
            {
                inverseBeginTransformation.Append(EndTransformation);//Our relative transformed reference from one time, to the second time
            }
            else //Inverse operations prepend instead of append
            {
                inverseBeginTransformation.Prepend(EndTransformation);//Our relative transformed reference from one time, to the second time
            }
            // Only the relative step from Begin to End is composed onto the current
            // transformation. Running Execute twice applies the move twice.
            Stroke.Transformation *= (inverseBeginTransformation);

        }
        #endregion

        #region Misc.

        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The result is the union of the current bounds and the bounds mapped back through the
        /// inverse of End and then through Begin. The region therefore covers the stroke both
        /// before and after the move.
        /// </summary>
        public override Rect OnGetBounds()
        {
            //Apply the various transformations to get the latest position of the item on the canvas
            var latestStrokeOverview = Stroke.TransformedBounds;
            Rect EndTransformStrokeOverview = latestStrokeOverview; 
            var tempTransform = EndTransformation;
            tempTransform.Invert();
            EndTransformStrokeOverview.Transform(tempTransform); //Apply inverted transform to get to stroke before end transform
            Rect reversedTransformOverview = EndTransformStrokeOverview;
            reversedTransformOverview.Transform(BeginTransformation); //Apply begin transform
            latestStrokeOverview.Union(reversedTransformOverview); //Combine transforms to get canvas position of transform operation before and after
            return latestStrokeOverview;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            return Stroke.TransformedConvexHull;
        }

        public override string ToString()
        {
            string dependentItemId = "";
            if (DependentOn != null)
            {
                dependentItemId = DependentOn.ID.ToString();
            }

            return base.ToString() + " Points[" + Stroke.Points.Count + "] DependentOn[" + dependentItemId + "]";
        }
        #endregion
    }
}
