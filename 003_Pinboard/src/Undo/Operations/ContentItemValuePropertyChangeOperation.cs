using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;

namespace Pinboard.Undo.Operations
{
  /// <summary>
  /// General content item operation of certain value.
  /// </summary>
  /// <typeparam name="ValueType">Type of property to be changed.</typeparam>
  public class ContentItemValuePropertyChangeOperation<ValueType> : ContentItemChangeOperation
  {
    /// <summary>
    /// Initializes a new instance of the ContentItemValuePropertyChangeOperation class.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="element">ContentItem whose property is changed</param>
    /// <param name="from">Old value</param>
    /// <param name="to">New value</param>
    public ContentItemValuePropertyChangeOperation(InteractingUser owner, ViewModel viewModel, ContentItem element, ValueType from, ValueType to, Expression<Func<ValueType>> propertyExpression) : this(owner, viewModel, element.GUID, from, to, ((MemberExpression)propertyExpression.Body).Member as PropertyInfo)
    {
    }

    /// <summary>
    /// The expression overload above passes the property of a member access such as () =&gt;
    /// item.Prop. Any other expression body makes its cast throw, and a field yields a null
    /// PropertyInfo.
    /// </summary>
    public ContentItemValuePropertyChangeOperation(InteractingUser owner, ViewModel viewModel, ContentItem element, ValueType from, ValueType to, PropertyInfo property) : this(owner, viewModel, element.GUID, from, to, property)
    {
    }

    /// <summary>
    /// The element is kept by GUID only, so the operation holds no reference to the item.
    /// </summary>
    public ContentItemValuePropertyChangeOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, ValueType from, ValueType to, PropertyInfo property) : base(owner, viewModel, elementGuid)
    {
      ViewModel = viewModel;
      OperationType = "Element";

      From = from;
      To = to;

      Property = property;
    }

    /// <summary>
    /// Current value
    /// </summary>
    public ValueType From { get; set; }

    /// <summary>
    /// Future value
    /// </summary>
    public ValueType To { get; set; }

    /// <summary>
    /// Property to be changed
    /// </summary>
    private PropertyInfo Property { get; set; }

    /// <seealso cref="Operation.Inverse()"/>
    public override Operation Inverse()
    {
      // The inverse reuses the same PropertyInfo with From and To swapped.
      return new ContentItemValuePropertyChangeOperation<ValueType>((Owner as InteractingUser), ViewModel, Guid, To, From, Property)
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    /// <seealso cref="Operation.Execute"/>
    public override void Execute()
    {
      // The item is resolved at execution time; a missing item is reported and left alone. The
      // property must be writable, and To must be assignable to it.
      var element = Element;
      if (element == null)
      {
        History.Fail("ContentItemValuePropertyChangeOperation [" + Property.Name + "]: Element does not exist anymore.");
        return;
      }
      Property.SetValue(element, To);
    }

    /// <seealso cref="Operation.Clone()"/>
    public override object Clone()
    {
      // Shallow copy: the clone shares Property, ViewModel and, for reference types, From and To.
      return MemberwiseClone();
    }

    /// <seealso cref="Operation.OnGetBounds()"/>
    public override Rect OnGetBounds()
    {
      if (Element != null)
      {
        return Element.Bounds;
      }
      // A missing item is reported, and an empty Rect at (0,0) with zero size is returned.
      History.Fail("ContentItemValuePropertyChangeOperation [" + Property.Name + "]: Element does not exist anymore.");
      return new Rect();
    }

    /// <seealso cref="Operation.OnGetConvexHull()"/>
    public override PolygonRegion OnGetConvexHull()
    {
      return new PolygonRegion(GetBounds());
    }

    /// <seealso cref="Operation.ToString()"/>
    public override string ToString()
    {
      string dependentToString = "";
      if (DependentOn != null)
      {
        dependentToString = DependentOn.ID.ToString();
      }
      // N.A. is printed when the item is no longer in the view model.
      return base.ToString() + "[" + Property.Name + "] Element[" + (Element == null ? "N.A." : Element.GUID.ToString()) + "] DependentOn[" + dependentToString + "] From [" + From + "] To [" + To + "]";
    }

    public override bool IsSameOperationType(ContentItemChangeOperation other)
    {
      // Merging needs the same ValueType and the same property name. Two changes of one property
      // merge; changes of two different properties, or of the same name with another ValueType, do
      // not.
      if (other is ContentItemValuePropertyChangeOperation<ValueType> op)
      {
        return Equals(op.Property?.Name, Property?.Name);
      }

      return false;
    }
  }
}
