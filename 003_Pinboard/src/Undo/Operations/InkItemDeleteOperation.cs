using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System.Windows;
using System.Windows.Ink;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to delete an ink item from a collection.
    /// </summary>
    public class InkItemDeleteOperation : ContentItemDeleteOperation
    {
        #region Properties

        /// <summary>
        /// The strokes.
        /// </summary>
        public StrokeCollection Strokes { get; set; }

        /// <summary>
        /// The position.
        /// </summary>
        public Point Position { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// InkItemDeleteOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is deleted</param>
        /// <param name="element">element that is deleted</param>
        /// <param name="index">the index in the collection</param>
        public InkItemDeleteOperation(InteractingUser owner, ContentItemCollection collection, InkItem element, int index)
            : base(owner, collection, element, index)
        {
            // Collection and Element are set again after the base constructor.
            this.Collection = collection;
            this.Element = element;
            this.OperationType = "Element";
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The inverse operation 
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override InputFramework.MultiUserControls.AnyUndo.Operation Inverse()
        {
            // The inverse add gets a copy from Element.Clone(). The add clamps Index into range
            // before inserting, so a stale Index still lands inside the collection.
            return new InkItemAddOperation((InteractingUser)Owner, this.Collection, (InkItem)this.Element.Clone(), this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow and shares Element, Collection and History with this operation.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // Uses the Element kept by the operation, so bounds are still available after the item
            // has left the collection.
            return this.Element.Bounds;
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetConvexHull()"/>
        /// </summary>
        /// <returns></returns>
        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(this.GetBounds());
        }

        /// <summary>
        /// ToString method
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            string depStr = "";
            if (DependentOn != null)
            {
                depStr = DependentOn.ID.ToString();
            }

            return base.ToString() + " Index[" + this.Index + "] OrigIndex[" + OriginalIndex + "] Element[" + (this.Element != null ? this.Element.GUID.ToString() : "N.A.") + "] DependentOn[" + depStr + "]";
        }
        #endregion
    }
}
