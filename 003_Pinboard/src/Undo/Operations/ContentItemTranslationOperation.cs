/*
 * An undoable move of a content item: Execute places the item at EndTranslation, and Inverse
 * clones the operation and swaps the two points. Its bounds are the rectangle spanned by the start
 * and end points. Each point setter recomputes that rectangle and stores it in _bounds.
 * RecalcBounds tells the base to refresh its cached bounds and hull from this rectangle.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using PaperUI.Primitives;
using System.Windows;

namespace Pinboard.Undo.Operations
{
    public class ContentItemTranslationOperation : ContentItemChangeOperation, ITranslationOperation
    {
        private Point _beginTranslation;
        /// <summary>
        /// Starts empty. In the constructor, the first setter builds the rectangle from
        /// BeginTranslation and a still-default (0,0) end; the second setter then corrects it.
        /// </summary>
        Rect _bounds = Rect.Empty;

        private Point _endTranslation;

        public ContentItemTranslationOperation(InteractingUser owner, ViewModel viewModel, ContentItem element,
            Point beginTranslation, Point endTranslation)
            : this(owner, viewModel, element.GUID, beginTranslation, endTranslation)
        {
        }

        public ContentItemTranslationOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, Point beginTranslation,
            Point endTranslation)
            : base(owner, viewModel, elementGuid)
        {
            BeginTranslation = beginTranslation;
            EndTranslation = endTranslation;
            OperationType = "Element";
        }

        public Point BeginTranslation
        {
            get { return _beginTranslation; }
            set
            {
                _beginTranslation = value;
                // Example: begin (10,20) and end (40,5) give a Rect at X 10, Y 5, width 30, height
                // 15.
                _bounds = new Rect(BeginTranslation, EndTranslation);
            }
        }
        public Point EndTranslation
        {
            get { return _endTranslation; }
            set
            {
                _endTranslation = value;
                _bounds = new Rect(BeginTranslation, EndTranslation);
            }
        }

        public bool Finalized { get; set; }

        public override Operation Inverse()
        {
            // Clone is a shallow MemberwiseClone. Point is a struct, so swapping on the copy
            // leaves this operation's points untouched.
            var inverseAction = (ContentItemTranslationOperation)Clone();
            var tmp = inverseAction.BeginTranslation;
            inverseAction.BeginTranslation = EndTranslation;
            inverseAction.EndTranslation = tmp;
            // Toggled, so the inverse of an inverse reports false again.
            inverseAction.IsInverse = !inverseAction.IsInverse;
            return inverseAction;
        }

        public override void Execute()
        {
            var elements = Element;
            // The assert reports the missing item to the history, and the next line still returns
            // so the null is never dereferenced.
            History.Assert(elements != null, "ContentItemTranslationOperation: Element is null. Cannot execute!");
            if (elements == null) return;

            // Sets an absolute position, not an offset, so running the operation more than once
            // gives the same result.
            Element.Position = EndTranslation;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
        public override Rect OnGetBounds()
        {
            return _bounds;
        }
        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }
        /// <summary>
        /// The setters update only _bounds. Raising both base flags makes the next GetBounds and
        /// GetConvexHull recompute from it, which is needed after the points change on an existing
        /// operation.
        /// </summary>
        public Rect RecalcBounds()
        {
            _recalcBounds = true;
            _recalcConvexHull = true;
            GetBounds(); //Recalculated and cached
            GetConvexHull(); //Recalculated and cached
            return GetBounds(); //Return cached rectangle
        }
        public override string ToString()
        {
            string dependenceID = "";
            if (DependentOn != null)
            {
                dependenceID = DependentOn.ID.ToString();
            }
            return base.ToString() +
                   " Element[" + (Element != null ? Element.GUID.ToString() : "N.A.") +
                   "] DependentOn[" + dependenceID + "] From [" + BeginTranslation.ToString() +
                   "] To [" + EndTranslation.ToString() + "]";
        }
    }
}
