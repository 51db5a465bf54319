/*
 * Records a change of an element's transformation from a begin matrix to an end matrix. It replays
 * the change as a relative difference appended to the element's current Transformation, so other
 * changes already applied to the element are kept. Inverse clones the operation, inverts both
 * matrices and flips IsInverse. Execute uses that flag to pick the multiplication order. The
 * bounds cover the current position and the estimated position at the begin matrix.
 */
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class ElementTransformationOperation : Operation, IElementOperation, ITransformationOperation
    {
        public ElementTransformationOperation(InteractingUser owner, Matrix beginTransformation, Matrix endTransformation, ContentModel element) : base(owner)
        {
            BeginTransformation = beginTransformation;
            EndTransformation = endTransformation;
            Element = element;
            OperationType = "Element";
        }

        public Matrix BeginTransformation { get; set; }
        public Matrix EndTransformation { get; set; }
        public ContentModel Element { get; set; }

        public override Operation Inverse()
        {
            // Matrix is a value type, so the clone holds its own copies, and inverting them leaves
            // this operation unchanged. Invert throws if a matrix is singular, such as a scale of
            // 0.
            ElementTransformationOperation ret = (ElementTransformationOperation)Clone();
            var newMatrix = ret.BeginTransformation;
            newMatrix.Invert();
            ret.BeginTransformation = newMatrix;
            newMatrix = ret.EndTransformation;
            newMatrix.Invert();
            ret.EndTransformation = newMatrix;
            ret.IsInverse = !ret.IsInverse;
            return ret;
        }

        public override void Execute()
        {
            // For the forward case, the difference is End * Begin⁻¹. For the inverse, Begin and
            // End are already inverted, so the result is Begin * End⁻¹, the exact inverse of the
            // forward difference. Running both therefore restores the previous transformation.
            // Example: translations of (10,0) and (30,0) give +20 forward and -20 back.
            Matrix difference = BeginTransformation;
            difference.Invert();
            if (!IsInverse)
                difference.Prepend(EndTransformation);
            else
                difference.Append(EndTransformation);
            // The property yields a copy of the struct, so it is modified locally and written
            // back. Calling Append directly on the property would change only a temporary copy.
            var transformation = Element.Transformation;
            transformation.Append(difference);
            Element.Transformation = transformation;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            // The current bounds are mapped back through End⁻¹ and then through Begin to estimate
            // the pre-change area, and the union of both is returned.
            Rect newrect = Element.GetTransformedBounds();
            Rect r = newrect;
            Matrix m = EndTransformation;
            m.Invert();
            r.Transform(m);
            Rect r2 = r;
            r2.Transform(BeginTransformation);
            newrect.Union(r2);
            return newrect;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }

        public override string ToString()
        {
            string s = "";
            if (DependentOn != null)
                s = DependentOn.ID.ToString();
            // Element is null-checked here, unlike the other ToString methods.
            return base.ToString() + ": " + (Element?.ToString() ?? "") + " DependentOn[" + s + "]";
        }

    }
}
