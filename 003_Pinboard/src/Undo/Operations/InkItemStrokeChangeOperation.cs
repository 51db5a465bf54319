using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;
using System.Windows.Ink;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// Represents an operation to change the strokes of an ink item.
    /// </summary>
    public class InkItemStrokeChangeOperation : ContentItemChangeOperation
    {
        #region Properties

        /// <summary>
        /// Strokes before change
        /// </summary>
        public StrokeCollection OldStrokes { get; set; }

        /// <summary>
        /// Strokes after change
        /// </summary>
        public StrokeCollection NewStrokes { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// InkItemStrokeChangeOperation constructor
        /// </summary>
        /// <param name="owner">owner of the operation</param>
        /// <param name="viewModel">viewModel containing the element</param>
        /// <param name="inkItem">the element that was changed</param>
        /// <param name="oldStrokes">stokes before change</param>
        /// <param name="newStrokes">strokes after change</param>
        public InkItemStrokeChangeOperation(InteractingUser owner, ViewModel viewModel, InkItem inkItem, StrokeCollection oldStrokes, StrokeCollection newStrokes)
            : base(owner, viewModel, inkItem.GUID)
        {
            this.ViewModel = viewModel;
            this.OldStrokes = oldStrokes;
            this.NewStrokes = newStrokes;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The inverse operation
        /// </summary>
        /// <returns>The inverse operation</returns>
        public override Operation Inverse()
        {
            // The inverse gets clones of both stroke collections, so later changes to this
            // operation's collections do not reach it. Element must be an InkItem here, because
            // the constructor reads its GUID.
            return new InkItemStrokeChangeOperation((InteractingUser)Owner, ViewModel, this.Element as InkItem, this.NewStrokes.Clone(), this.OldStrokes.Clone())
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
            // The as-cast lets a non-ink element end in History.Fail, leaving the item untouched
            // instead of throwing.
            InkItem ink = this.Element as InkItem;

            if (ink == null)
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("InkItemStrokeChangeOperation: Element is not an InkItem.");
                return;
            }
   
            // Clearing first makes the item hold exactly NewStrokes afterwards, not a merge with
            // its current strokes. The Stroke objects added are the ones held by NewStrokes.
            ink.StrokeCollection.Clear();
            ink.StrokeCollection.Add(this.NewStrokes);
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
        public override Rect OnGetBounds()
        {
            // When the element is gone, History.Fail is called and default(Rect) is returned.
            var element = this.Element;
            if (element == null)
            {
                InputFramework.MultiUserControls.AnyUndo.History.Fail("InkItemStrokeChangeOperation: Element does not exist anymore.");
                return default(Rect);
            }
            return element.Bounds;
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

            // Only stroke counts are printed. Replacing 3 strokes with 5 shows "Strokes [3] To
            // [5]".
            return base.ToString() + " InkItem[" + this.Element + "] DependentOn[" + depStr + "] Strokes [" + this.OldStrokes.Count + "] To [" + this.NewStrokes.Count + "]";
        }
        #endregion
    }
}
