using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to add an ink item to a collection.
    /// </summary>
    public class InkItemAddOperation : ContentItemAddOperation
    {
        #region Properties

        /// <summary>
        /// Indicator whether conversion shows recognition results.
        /// </summary>
        /// <remarks>
        /// If the ink is converted, it is shown with recognition (IsNewItem = true)
        /// </remarks>
        public bool IsNewItem { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// InkItemAddOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is added</param>
        /// <param name="element">element that is added</param>
        /// <param name="index">the index in the collection</param>
        public InkItemAddOperation(InteractingUser owner, ContentItemCollection collection, InkItem element, int index)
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
        public override InputFramework.MultiUserControls.AnyUndo.Operation Inverse()
        {
            // The inverse gets a copy made by Element.Clone(), not Element itself. Index and
            // OriginalIndex carry over, so the delete starts from the slot this add used.
            return new InkItemDeleteOperation((InteractingUser)Owner, this.Collection, (InkItem)this.Element.Clone(), this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // Clamps Index into 0..Count and stores it back, so the inverse sees the slot that was
            // actually used. On a collection of 3, an Index of 7 becomes 3 (an append) and -2
            // becomes 0.
            if (this.Index < 0)
            {
                this.Index = 0;
            }
            else if (this.Index > this.Collection.Count)
            {
                this.Index = this.Collection.Count;
            }
            // EditMode is cleared on Element before the copy below is made.
            if (IsNewItem)
            {
                this.Element.EditMode = false;
            }
            // A copy is inserted, so Element stays with the operation and every redo inserts a
            // fresh instance.
            this.Collection.Insert(this.Index, this.Element.Clone(false));
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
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
