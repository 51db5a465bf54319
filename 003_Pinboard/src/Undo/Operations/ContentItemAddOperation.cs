using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using System.Windows;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to add a content item to a collection.
    /// </summary>
    public class ContentItemAddOperation : InsertOperation, IContentItemOperation
    {
        #region Properties

        /// <summary>
        /// The collection to insert into.
        /// </summary>
        public ContentItemCollection Collection { get; protected set; }

        /// <summary>
        /// The content item that was added.
        /// </summary>
        public ContentItem Element { get; set; }

        /// <summary>
        /// The GUID of the content item that was added.
        /// </summary>
        public Guid Guid
        {
            // This reads through Element, so it throws when Element is null.
            get { return this.Element.GUID; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// ContentItemAddOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="collection">collection in which the element is added</param>
        /// <param name="element">element that is added</param>
        /// <param name="index">the index in the collection</param>
        public ContentItemAddOperation(InteractingUser owner, ContentItemCollection collection, ContentItem element, int index)
            : base(owner, index)
        {
            this.Collection = collection;
            this.Element = element;
            this.OperationType = "Element";

            // The subscription lets size changes mark the cached bounds for recalculation. It also
            // keeps this operation reachable for as long as Element is.
            this.Element.PropertyChanged += OnPropertyChanged;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The inverse operation 
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override Operation Inverse()
        {
            // The inverse gets the same Element object. Index and OriginalIndex carry over, so the
            // delete starts from the slot this add used.
            return new ContentItemDeleteOperation((InteractingUser)Owner, this.Collection, this.Element, this.Index) { ID = ID, OriginalIndex = this.OriginalIndex, History = History, IsInverse = true };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // Clamps Index into 0..Count and stores it back. On a collection of 3, an Index of 5
            // becomes 3 (an append) and -1 becomes 0.
            if (this.Index < 0)
            {
                this.Index = 0;
            }
            else if (this.Index > this.Collection.Count)
            {
                this.Index = this.Collection.Count;
            }
            // Element stays with the operation, and each execute inserts a fresh Clone(false)
            // copy.
            this.Collection.Insert(this.Index, this.Element.Clone(false));
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow and shares Element, Collection and History.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // These are the bounds of the stored Element. They can be NaN while it is in edit
            // mode.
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


        // removes the need for a new ContentItemAddOperation
        public Rect RecalcBounds()
        {
            // Both flags are set before the calls below, so the cached bounds and hull are rebuilt
            // rather than reused. The bounds returned are those after both refreshes.
            this._recalcBounds = true;
            this._recalcConvexHull = true;

            // triggers GetBound and updates convexhull
            this.GetBounds();
            this.GetConvexHull();
            return this.GetBounds();
        }

        // The ContentItemAddOperation should not track changes if the elements 
        // EditMode is true. Even if the bounds of the element changed the 
        // stored bounds will not be changed. As soon as the element is leaving
        // edit mode the bounds for the upper cases where it has a value of NaN
        // are recalculated and stored again.
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.Element.EditMode)
            {
                // WpfText does not recalculate its bounds during edit mode, i.e.
                // its width and height are NaNs as long as it is in edit mode.
                return;
            }

            // recalculate later on demand
            if ((e.PropertyName == "Width" || e.PropertyName == "Height") && Double.IsNaN (this.Element.Bounds.Width) || Double.IsNaN (this.Element.Bounds.Height)) {
                // Both flags are set together because the hull is built from the bounds.
                this._recalcBounds = true;
                this._recalcConvexHull = true;
            }
        }
    }
}
