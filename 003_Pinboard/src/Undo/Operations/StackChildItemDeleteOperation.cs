using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System;
using System.Diagnostics;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to delete a child item of an item stack from a collection.
    /// </summary>
    public class StackChildItemDeleteOperation : ContentItemDeleteOperation
    {
        #region Properties

        /// <summary>
        /// Guid of the item stack
        /// </summary>
        public Guid ItemStackGuid { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// StackChildItemDeleteOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is deleted</param>
        /// <param name="itemStackGuid">the GUID of the item stack in which the element is deleted</param>
        /// <param name="element">element that is deleted</param>
        /// <param name="index">the index in the collection</param>
        public StackChildItemDeleteOperation(InteractingUser owner, ContentItemCollection collection, Guid itemStackGuid, ContentItem element, int index)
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
            // The inverse gets the same Element object, not a copy. The add then inserts a
            // Clone(false) of it into the stack.
            return new StackChildItemAddOperation((InteractingUser)Owner, this.Collection, this.ItemStackGuid, this.Element, this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // The direct cast requires that ItemStackGuid names an ItemStack in Collection. Any
            // other item type makes it throw.
            ItemStack stack = (ItemStack)this.Collection.GetByGUID(this.ItemStackGuid, false);
            int actualPosition = -1;

            //find element in stack which has to be deleted
            for (int i = 0; i < stack.Stack.Count; i++)
            {
                // Matching is by GUID because the stack holds copies of the element, inserted by
                // the add operation, not Element itself.
                if (stack.Stack[i].GUID == this.Element.GUID)
                {
                    actualPosition = i;
                    break;
                }
            }

            if (actualPosition < 0)
            {
                this.Index = 0;
                Trace.WriteLine("StackChildItemDeleteOperation: Tried to insert out of bounds. Corrected Index.");
                return;
            }

            // The recorded Index is only a hint, because the stack may have changed since the
            // operation was recorded. If the item was recorded at 2 and is now at 0, slot 0 is
            // removed and Index becomes 0 for the inverse.
            if (actualPosition != this.Index)
            {
                this.Index = actualPosition;
                Trace.WriteLine("StackChildItemDeleteOperation: Tried to delete at wrong index position. Corrected Index.");
            }
            stack.Stack.RemoveAt(this.Index);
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
            // These are the bounds of the Element kept by the operation.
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
