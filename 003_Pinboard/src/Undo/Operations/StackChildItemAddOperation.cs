using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System;
using System.Diagnostics;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to add a child item of an item stack to a collection.
    /// </summary>
    public class StackChildItemAddOperation : ContentItemAddOperation
    {
        #region Properties
        /// <summary>
        /// Guid of the item stack
        /// </summary>
        public Guid ItemStackGuid { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// StackChildItemAddOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is added</param>
        /// <param name="itemStackGuid">the GUID of the item stack in which the element is inserted</param>
        /// <param name="element">element that is added</param>
        /// <param name="index">the index in the collection</param>
        public StackChildItemAddOperation(InteractingUser owner, ContentItemCollection collection, Guid itemStackGuid, ContentItem element, int index)
            : base(owner, collection, element, index)
        {
            this.Collection = collection;
            this.Element = element;
            this.ItemStackGuid = itemStackGuid;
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
            // The inverse gets the same Element object, and the delete finds its copy in the stack
            // by GUID.
            return new StackChildItemDeleteOperation((InteractingUser)Owner, this.Collection, this.ItemStackGuid, this.Element, this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // Clamps Index into 0..Stack.Count and stores it back, so the inverse delete starts
            // from the slot that was used. With 4 children, an Index of 9 becomes 4, which is an
            // append.
            if (this.Index < 0)
            {
                this.Index = 0;
                Trace.WriteLine("StackChildItemAddOperation: Tried to insert out of bounds. Corrected Index.");
            }
            else if (this.Index > ((ItemStack)this.Collection.GetByGUID(this.ItemStackGuid, false)).Stack.Count)
            {
                // The stack is looked up by GUID again each time. The cast requires the found item
                // to be an ItemStack.
                this.Index = ((ItemStack)this.Collection.GetByGUID(this.ItemStackGuid, false)).Stack.Count;
                Trace.WriteLine("StackChildItemAddOperation: Tried to insert out of bounds. Corrected Index.");
            }
            ((ItemStack)this.Collection.GetByGUID(this.ItemStackGuid, false)).Stack.Insert(this.Index, this.Element.Clone(false));
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow, so it shares Element and Collection.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override System.Windows.Rect OnGetBounds()
        {
            // These are the bounds of the stored Element, not of the copy in the stack.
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
