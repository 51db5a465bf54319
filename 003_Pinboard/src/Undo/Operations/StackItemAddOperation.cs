using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to add an item stack to a collection.
    /// </summary>
    public class StackItemAddOperation : ContentItemAddOperation
    {
        #region Constructors

        /// <summary>
        /// StackItemAddOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is added</param>
        /// <param name="element">element that is added</param>
        /// <param name="index">the index in the collection</param>
        public StackItemAddOperation(InteractingUser owner, ContentItemCollection collection, ItemStack element, int index)
            : base(owner, collection, element, index)
        {
            // Execute is inherited from ContentItemAddOperation, which clamps Index into 0..Count
            // and inserts a Clone(false) of Element.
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
        public override Operation Inverse()
        {
            // The inverse gets the same Element object. The delete finds the inserted copy by
            // GUID.
            return new StackItemDeleteOperation((InteractingUser)Owner, this.Collection, this.Element, this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow and shares Element and Collection.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override System.Windows.Rect OnGetBounds()
        {
            // These are the bounds of the stored Element, not of the copy in the collection.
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
