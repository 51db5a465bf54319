using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to change the importance of a content item.
    /// </summary>
    public class ContentItemImportanceChangeOperation : ContentItemChangeOperation
    {
        #region Properties

        /// <summary>
        /// Start value
        /// </summary>
        public int From { get; set; }

        /// <summary>
        /// End value
        /// </summary>
        public int To { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// ContentItemImportanceChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="elementGuid">GUID of the element that was changed</param>
        /// <param name="from">importance before the change</param>
        /// <param name="to">importance after the change</param>
        public ContentItemImportanceChangeOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, int from, int to)
            : base(owner, viewModel, elementGuid)
        {
            // The ViewModel is left to the base constructor, which receives it.
            this.OperationType = "Element";
            this.From = from;
            this.To = to;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The inverse operation 
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override Operation Inverse()
        {
            // The inverse is built from the GUID, not from the Element object. It swaps the
            // values, so an importance change from 1 to 3 inverts to one from 3 to 1.
            return new ContentItemImportanceChangeOperation((InteractingUser)Owner, this.ViewModel, this.Guid, this.To, this.From)
            {
                ID = ID, 
                History = this.History, 
                IsInverse = true
            };
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public override void Execute()
        {
            // The value is written as given. No range check is made here. A missing element is
            // reported and left alone.
            var element = this.Element;
            if (element == null)
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("ContentItemImportanceChangeOperation: Element does not exist anymore.");
                return;
            }
            element.ImportanceLevel = To;
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // The clone is shallow, and From and To are copied as values.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // When the element is gone, History.Fail is called and default(Rect) is returned,
            // which is a zero-sized rectangle at the origin.
            if (this.Element != null)
            {
                return this.Element.Bounds;
            }
            else
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("ContentItemImportanceChangeOperation: Element does not exist anymore.");
            }

            return default(Rect);
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetConvexHull()"/>
        /// </summary>
        /// <returns></returns>
        public override PolygonRegion OnGetConvexHull()
        {
            // The hull is the bounding rectangle taken from GetBounds.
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
            // The output shows "N.A." for a missing element and an empty DependentOn when there is
            // no dependency.
            return base.ToString() + " Element[" + (Element != null ? Element.GUID.ToString() : "N.A.") + "] DependentOn[" + depStr + "] From [" + this.From.ToString() + "] To [" + this.To.ToString() + "]";
        }

        #endregion
    }
}
