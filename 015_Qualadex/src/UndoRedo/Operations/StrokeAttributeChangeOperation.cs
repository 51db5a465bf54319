/*
 * Records a change to one named property of a stroke and replays it by reflection. One constructor
 * takes the old and new values directly. The other reads the property from a same-typed earlier
 * snapshot and the live stroke. Execute writes To to the property, and Inverse swaps From and To
 * to form the undo step, keeping ID and History. The property name is validated at construction,
 * so a misspelled name fails when the operation is created.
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
    public class StrokeAttributeChangeOperation : Operation, IStrokeOperation
    {
        public StrokeAttributeChangeOperation(InteractingUser owner, object from, object to, string property, SimpleStrokeModel stroke) : base(owner)
        {
            // Validation uses the runtime type, so properties declared only by a subclass of
            // SimpleStrokeModel are accepted.
            if (stroke.GetType().GetProperty(property) == null)
                throw new ArgumentException(String.Format("Property {0} does not exist in type {1}", property, stroke.GetType()));
            From = from;
            To = to;
            Property = property;
            Stroke = stroke;
            OperationType = "Stroke";
        }

        public StrokeAttributeChangeOperation(InteractingUser owner, string property, SimpleStrokeModel from, SimpleStrokeModel stroke) : base(owner)
        {
            // The exact type match lets the PropertyInfo taken from the snapshot be used to read
            // the live stroke as well.
            if (@from.GetType() != stroke.GetType())
                throw new ArgumentException("from and element must be of the same type");
            PropertyInfo pi = @from.GetType().GetProperty(property);
            if (pi == null)
                throw new ArgumentException(String.Format("Property {0} does not exist in type {1}", property, stroke.GetType()), "stroke");
            // From is the snapshot value and To is the current value, so the operation describes
            // the change already made.
            From = pi.GetValue(@from);
            To = pi.GetValue(stroke);
            Property = property;
            Stroke = stroke;
            OperationType = "Stroke";
        }

        public override Operation Inverse()
        {
            // Swapping the values makes Execute restore the earlier attribute. The new operation
            // is marked IsInverse.
            return new StrokeAttributeChangeOperation((InteractingUser)Owner, To, From, Property, Stroke) { ID = ID, History = History, IsInverse = true };
        }

        public override void Execute()
        {
            // If the property cannot be found, the write is skipped without an error, while
            // SetValue throws if To does not fit the property type.
            PropertyInfo pi = Stroke.GetType().GetProperty(Property);
            pi?.SetValue(Stroke, To);
        }

        public object From { get; set; }
        public object To { get; set; }
        public string Property { get; set; }
        /// <summary>
        /// Set only in the constructors, so the operation always targets the stroke it was created
        /// with. A memberwise clone shares the same stroke.
        /// </summary>
        public SimpleStrokeModel Stroke { get; }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override Rect OnGetBounds()
        {
            return Stroke.TransformedBounds;
        }

        public override PolygonRegion OnGetConvexHull()
        {
            return Stroke.TransformedConvexHull;
        }

        public override string ToString()
        {
            string s = "";
            if(DependentOn != null)
                s = DependentOn.ID.ToString();
            // The string lists the base text, stroke Id, dependency ID and both values.
            return String.Format("{0} Stroke[{1}] DependentOn[{2}] From [{3}] To [{4}]",
                base.ToString(), Stroke.Id, s, From, To);
        }
    }
}
