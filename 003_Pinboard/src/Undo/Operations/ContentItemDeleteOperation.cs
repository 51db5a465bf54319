/*
 * An undoable removal of a content item from a ContentItemCollection, tracked by the element's
 * GUID and by the index held in the DeleteOperation base. Inverse builds a ContentItemAddOperation
 * that puts the same element back at Index and keeps OriginalIndex, ID and History. Execute
 * handles items that have shifted since the operation was recorded: it finds the item again by
 * GUID and corrects Index before removing it.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Windows;

namespace Pinboard.Undo.Operations
{
    public class ContentItemDeleteOperation : DeleteOperation, IContentItemOperation
    {
        public ContentItemDeleteOperation(InteractingUser owner, ContentItemCollection collection,
            ContentItem element, int index)
            : base(owner, index)
        {
            Collection = collection;
            Element = element;
            OperationType = "Element";
        }

        public ContentItemCollection Collection { get; protected set; }
        
        public ContentItem Element { get; set; }
        /// <summary>
        /// Reads through Element, so it throws if Element is null.
        /// </summary>
        public Guid Guid { get { return Element.GUID; } }

        public List<ContentItem> Childs { get; set; }

        public override Operation Inverse()
        {
            return new ContentItemAddOperation((InteractingUser)Owner, Collection, Element, Index)
            {
                ID = ID,
                OriginalIndex = OriginalIndex,
                History = History,
                IsInverse = true
            };
        }

        public override void Execute()
        {
            // Lookup goes by GUID, not by position, so earlier inserts or removals do not stop the
            // item from being found.
            ContentItem foundElement = Collection.GetByGUID(Element.GUID, false);
            //just try to execute, if we cannot find the element at the desired position
            //then correct index and delete
            if (foundElement == null)
            {
                History.Fail("ContentItemDeleteOperation: Could not find element in Collection.");
                return;
            }

            // Example: recorded Index 3, but the item now sits at 1. Index becomes 1, and because
            // Inverse reads Index, undo reinserts at 1.
            if (Collection.IndexOf(foundElement) != Index)
            {
                Index = Collection.IndexOf(foundElement);
                Trace.WriteLine("ContentItemDeleteOperation: Tried to delete at wrong index position (StrokeDeleteOperation). Corrected Index.");
            }

            // Removes by the corrected index, which at this point always holds foundElement.
            Collection.RemoveAt(Index);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Uses the removed element's last bounds and needs Element to be non-null.
        /// </summary>
        public override Rect OnGetBounds()
        {
            return Element.Bounds;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }

        public override string ToString()
        {
            string dependenceID = "";
            if (DependentOn != null)
            {
                dependenceID = DependentOn.ID.ToString();
            }
            return base.ToString() +
                   " Index[" + Index + "] OrigIndex[" + OriginalIndex + "] Element[" +
                   (Element != null ? Element.GUID.ToString() : "N.A.") +
                   "] DependentOn[" + dependenceID + "]";
        }
    }
}
