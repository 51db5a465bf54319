using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to change the scale of a content item.
    /// </summary>
    public class ContentItemScaleChangeOperation : ContentItemChangeOperation
    {
        #region Properties

        /// <summary>
        /// Start value
        /// </summary>
        public double From { get; set; }

        /// <summary>
        /// End value
        /// </summary>
        public double To { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// ContentItemScaleChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="element">content item that should be changed</param>
        /// <param name="from">value before the change</param>
        /// <param name="to">value after the change</param>
        public ContentItemScaleChangeOperation(InteractingUser owner, ViewModel viewModel, ContentItem element, double from, double to)
            : this(owner, viewModel, element.GUID, from, to)
        {
        }

        /// <summary>
        /// ContentItemScaleChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="elementGuid">GUID of the content item that will be changed</param>
        /// <param name="from">value before the change</param>
        /// <param name="to">value after the change</param>
        public ContentItemScaleChangeOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, double from, double to)
            : base(owner, viewModel, elementGuid)
        {
            // The view model is stored here as well as being passed to the base constructor.
            this.ViewModel = viewModel;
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
            // The inverse swaps From and To, so a change from 1.0 to 1.5 inverts to one from 1.5
            // to 1.0. It keeps this operation's ID and History, and IsInverse marks it as the undo
            // direction.
            return new ContentItemScaleChangeOperation((InteractingUser)Owner, ViewModel, this.Guid, this.To, this.From)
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
            // Only the end value is written and From is never compared with the current scale, so
            // executing twice gives the same result. A missing element is reported and left alone.
            var element = this.Element;
            if (element == null)
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("ContentItemScaleChangeOperation: Element does not exist anymore.");
                return;
            }
            element.ScaleFactor = this.To;
        }

        /// <summary>
        /// Clones this operation
        /// </summary>
        /// <returns>A clone of this operation</returns>
        public override object Clone()
        {
            // MemberwiseClone is shallow. The clone shares Owner, ViewModel and History, while
            // From and To are copied as values.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetBounds()"/>
        /// </summary>
        /// <returns></returns>
        public override Rect OnGetBounds()
        {
            // When the element is gone, History.Fail is called and the method falls through to
            // default(Rect), which is a zero-sized rectangle at the origin.
            if (this.Element != null)
            {
                return this.Element.Bounds;
            }
            else
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("ContentItemScaleChangeOperation: Element does not exist anymore.");
            }

            return default(Rect);
        }

        /// <summary>
        /// Overriden from <see cref="InputFramework.MultiUserControls.AnyUndo.Operation.OnGetConvexHull()"/>
        /// </summary>
        /// <returns></returns>
        public override PolygonRegion OnGetConvexHull()
        {
            // The hull is the plain bounding rectangle from GetBounds, so it follows whatever
            // bounds the operation currently holds.
            return new PolygonRegion(this.GetBounds());
        }

        /// <summary>
        /// ToString method
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Stays empty when there is no dependency, so the output then shows "DependentOn[]".
            string depStr = "";
            if (DependentOn != null)
            {
                depStr = DependentOn.ID.ToString();
            }
            return base.ToString() + " Element[" + (Element != null ? Element.GUID.ToString() : "N.A.") + "] DependentOn[" + depStr + "] From [" + this.From.ToString() + "] To [" + this.To.ToString() + "]";
        }

        #endregion
    }
}
