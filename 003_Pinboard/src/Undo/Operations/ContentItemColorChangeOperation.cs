/*
 * An undoable change of a content item's integer ColorID, from From to To, with the item found by
 * GUID through the ContentItemChangeOperation base. Inverse returns a new operation with the two
 * values swapped and carries over ID and History. Execute and the bounds query report History.Fail
 * when the item can no longer be found, so a missing target is logged through the history rather
 * than thrown.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Linq;
using System.Windows;

namespace Pinboard.Undo.Operations
{
    public class ContentItemColorChangeOperation : ContentItemChangeOperation
    {
        /// <summary>
        /// Passes the item's GUID on to the other constructor, which does the real setup.
        /// </summary>
        public ContentItemColorChangeOperation(InteractingUser owner, ViewModel viewModel, ContentItem element, int from, int to)
            : this(owner, viewModel, element.GUID,  from, to)
        {
        }

        public ContentItemColorChangeOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, int from, int to)
            : base(owner, viewModel, elementGuid)
        {
            ViewModel = viewModel;

            OperationType = "Element";
            From = from;
            To = to;
        }

        public int From { get; set; }
        public int To { get; set; }


        /// <summary>
        /// For example, From 2 and To 5 give an inverse that sets ColorID to 5→2. IsInverse is
        /// always set to true here and is not toggled.
        /// </summary>
        public override Operation Inverse()
        {
            return new ContentItemColorChangeOperation((InteractingUser)Owner, ViewModel, Guid, To, From)
            {
                ID = ID,
                History = History,
                IsInverse = true
            };
        }

        public override void Execute()
        {
            if (Element == null)
            {
                History.Fail("ContentItemColorChangeOperation: Element does not exist anymore.");
                return;
            }
            // Writes To directly; the item's current color is not compared with From first.
            Element.ColorID = To;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Undo regions come from the item's bounds. A missing item yields an empty Rect after the
        /// failure is reported.
        /// </summary>
        public override Rect OnGetBounds()
        {     
            if(Element != null)
            {
                return Element.Bounds;
            }

            History.Fail("ContentItemColorChangeOperation: Element does not exist anymore.");
            return new Rect();
        }
        /// <summary>
        /// The hull is just the bounds rectangle turned into a polygon.
        /// </summary>
        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }
        /// <summary>
        /// Shows "N.A." when the item is gone and an empty DependentOn field when there is no
        /// dependency.
        /// </summary>
        public override string ToString()
        {
            string dependenceID = "";
            if (DependentOn != null)
            {
                dependenceID = DependentOn.ID.ToString();
            }
            return base.ToString() +
                   " Element[" + (Element != null ? Element.GUID.ToString() : "N.A.") +
                   "] DependentOn[" + dependenceID + "] From [" + From.ToString() +
                   "] To [" + To.ToString() + "]";
        }
    }
}
