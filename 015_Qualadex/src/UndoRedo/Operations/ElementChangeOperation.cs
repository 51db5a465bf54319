/*
 * Records a change to one named property of a content element and replays it by reflection. One
 * constructor takes the old and new values directly. The other reads the property from two
 * instances of the same type: an earlier snapshot and the live element. Execute writes To into the
 * property, and Inverse swaps To and From to produce the undo step, keeping ID and History. The
 * property name is checked in both constructors, so a bad name fails when the operation is created
 * rather than when it is replayed.
 */
using System;
using System.Reflection;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Qualadex.Model;

namespace Qualadex.UndoRedo.Operations
{
    public class ElementChangeOperation : Operation, IElementOperation
    {
        public ElementChangeOperation(InteractingUser owner, object from, object to, string property, ContentModel element) : base(owner)
        {
            // The check uses the element's runtime type, not ContentModel, so properties that only
            // a subclass declares are accepted.
            if (element.GetType().GetProperty(property) == null)
                throw new ArgumentException(String.Format("Property {0} does not exist in type {1}", property, element.GetType()));
            From = from;
            To = to;
            Property = property;
            Element = element;
            OperationType = "Element";
        }

        public ElementChangeOperation(InteractingUser owner, string property, ContentModel from, ContentModel element) : base(owner)
        {
            // The runtime types must match exactly because the PropertyInfo taken from the
            // snapshot is also used to read the element. A subclass instance is rejected here even
            // if it has the property.
            if (@from.GetType() != element.GetType())
                throw new ArgumentException("from and element must be of the same type");
            PropertyInfo pi = @from.GetType().GetProperty(property);
            if (pi == null)
                throw new ArgumentException(String.Format("Property {0} does not exist in type {1}", property, element.GetType()), "element");
            // From comes from the snapshot and To from the live element, so the operation
            // describes the change that has already led to the current state.
            From = pi.GetValue(@from);
            To = pi.GetValue(element);
            Property = property;
            Element = element;
            OperationType = "Element";
        }

        public override Operation Inverse()
        {
            // With To and From swapped, this operation's Execute writes the earlier value back. It
            // is marked IsInverse.
            return new ElementChangeOperation((InteractingUser)Owner, To, From, Property, Element) { ID = ID, History = History, IsInverse = true };
        }

        public override void Execute()
        {
            // The property is looked up by name on each run. If it is not found, the
            // null-conditional call skips the write without an error, while SetValue throws if To
            // does not fit the property type.
            PropertyInfo pi = Element.GetType().GetProperty(Property);
            pi?.SetValue(Element, To);
        }

        public object From { get; set; }
        public object To { get; set; }
        public string Property { get; set; }
        public ContentModel Element { get; set; }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            // Only the element's current bounds are reported, not its bounds before the change.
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
            return base.ToString() + String.Format(": {0}({1}).{2} [{3}] to [{4}] DependentOn[{5}]", 
                Element, Element.Id, Property, From, To, s);
        }

    }
}
