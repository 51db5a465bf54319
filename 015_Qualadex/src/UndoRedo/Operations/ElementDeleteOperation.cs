/*
 * Removes one content element from a list as an undoable operation, mirroring ElementAddOperation.
 * Execute finds the element by its current position instead of trusting the recorded index.
 * Inverse builds an ElementAddOperation with the same element, index, list, ID, OriginalIndex and
 * History.
 */
using System.Collections.Generic;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class ElementDeleteOperation : DeleteOperation, IElementOperation
    {
        public ElementDeleteOperation(InteractingUser owner, ContentModel element, int index, IList<ContentModel> container) : base(owner, index)
        {
            Element = element;
            Container = container;
            OperationType = "Element";
        }

        public ContentModel Element { get; set; }
        private IList<ContentModel> Container { get; }

        public override Operation Inverse()
        {
            // The add operation clamps the index itself, so reinsertion still works if the list
            // has shrunk since then.
            return new ElementAddOperation((InteractingUser)Owner, Element, Index, Container) { ID = ID, OriginalIndex = OriginalIndex, History = History , IsInverse = true};
        }

        public override void Execute()
        {
            // If the element is no longer in the list, nothing is removed and Index keeps its
            // recorded value.
            if (Container.IndexOf(Element) == -1)
                return;
            // Index is resynced to the element's real position. For example, if it was recorded as
            // 3 but the element now sits at 1, Index becomes 1, and the inverse add reinserts it
            // at 1.
            if (Container.IndexOf(Element) != Index)
                Index = Container.IndexOf(Element);
            Container.RemoveAt(Index);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            return Element.GetTransformedBounds();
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
