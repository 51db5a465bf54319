/*
 * Records the insertion of one content element into a list as an undoable operation, and replays
 * it. Execute fits the stored index into the list's current range before inserting. Inverse builds
 * an ElementDeleteOperation for the same element, index and list, and copies over ID,
 * OriginalIndex and History. Bounds are the element's transformed bounds grown slightly, and the
 * convex hull is a rectangle built from those bounds.
 */
using System.Collections.Generic;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class ElementAddOperation : InsertOperation, IElementOperation
    {
        public ElementAddOperation(InteractingUser owner, ContentModel element, int index, IList<ContentModel> container) : base(owner, index)
        {
            Element = element;
            Container = container;
            OperationType = "Element";
        }

        public ContentModel Element { get; set; }
        private IList<ContentModel> Container { get; } 

        public override Operation Inverse()
        {
            // The inverse is given the same list reference, so undoing removes the element from
            // the list this operation inserted into.
            return new ElementDeleteOperation((InteractingUser)Owner, Element, Index, Container) { ID = ID, OriginalIndex = OriginalIndex, History = History, IsInverse = true };
        }

        public override void Execute()
        {
            // The list may have changed since the operation was recorded, so the index is clamped.
            // For example, Index 7 on a 5-item list becomes 5 and appends, and -1 becomes 0. Index
            // itself is overwritten, so ToString and a later Inverse see the clamped value.
            if (Index < 0)
            {
                Index = 0;
            } else if (Index > Container.Count)
            {
                Index = Container.Count;
            }
            Container.Insert(Index, Element);
        }

        public override object Clone()
        {
            // This is a shallow copy, so the clone shares the same Element and Container
            // references.
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            Rect rect = Element.GetTransformedBounds();
            // Inflate by Size(2, 2) grows each side by 2, so a 10x10 rectangle becomes 14x14.
            rect.Inflate(new Size(2, 2));
            return rect;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            return new PolygonRegion(GetBounds());
        }

        public override string ToString()
        {
            string s = "";
            if (DependentOn != null)
                s = DependentOn.ID.ToString();
            return base.ToString() + " Index[" + Index + "] OrigIndex[" + OriginalIndex + "] Element[" + Element.Id + "] DependentOn[" + s + "]";
        }
    }
}
