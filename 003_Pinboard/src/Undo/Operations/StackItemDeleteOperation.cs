using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System.Collections.Generic;
using System.Diagnostics;
using InputFramework.WPFDevices;
using InputFramework.MultiUserControls.AnyUndo;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to delete an item stack from a collection.
    /// </summary>
    public class StackItemDeleteOperation : ContentItemDeleteOperation
    {
        #region Properties
        /// <summary>
        /// The elements of the deleted Item Stack
        /// </summary>
        public List<ContentItem> StackElements { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// StackItemDeleteOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is deleted</param>
        /// <param name="element">element that is deleted</param>
        /// <param name="index">the index in the collection</param>
        public StackItemDeleteOperation(InteractingUser owner, ContentItemCollection collection, ContentItem element, int index)
            : base(owner, collection, element, index)
        {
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
            // Element must be an ItemStack, or this cast throws.
            return new StackItemAddOperation((InteractingUser)Owner, this.Collection, (ItemStack)this.Element, this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true};
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            ItemStack stack;
            // The stack is found by GUID. If it is absent, or the item is not an ItemStack,
            // History.Fail is called and the collection is left unchanged.
            if ((stack = this.Collection.GetByGUID(this.Guid, false) as ItemStack) == null)
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("StackItemDeleteOperation: Element not in view model.");
                return;
            }

            // The current position wins over the recorded one. If a stack was recorded at 5 and
            // now sits at 3, slot 3 is removed and Index becomes 3 for the inverse.
            if (this.Collection.IndexOf(stack) != this.Index)
            {
                this.Index = this.Collection.IndexOf(stack);
                Trace.WriteLine("StackItemDeleteOperation: Tried to delete at wrong index position. Corrected Index.");
            }
            
            // This removes the instance found by GUID, which need not be the same object as
            // Element.
            this.Collection.RemoveAt(this.Index);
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
            // Uses the stored Element, so bounds are still known once the stack has been removed.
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
