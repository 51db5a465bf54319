using System;
using System.Windows;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;

namespace Pinboard.Undo.Operations
{
  /// <summary>
  /// Change parent operation of ContentItem
  /// </summary>
  public class ContentItemParentChangeOperation : ContentItemChangeOperation
  {
    /// <summary>
    /// Initializes a new instance of the ContentItemParentChangeOperation class.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="element">ContentItem on which the change of element has been performed</param>
    /// <param name="from">Old element</param>
    /// <param name="to">New element</param>
    public ContentItemParentChangeOperation(InteractingUser owner, ViewModel viewModel, ContentItem element, Guid? @from, Guid? to) : this(owner, viewModel, element.GUID, from, to)
    {
    }

    /// <summary>
    /// A null From or To means the item sits directly in the content container.
    /// </summary>
    public ContentItemParentChangeOperation(InteractingUser owner, ViewModel viewModel, Guid elementGuid, Guid? @from, Guid? to) : base(owner, viewModel, elementGuid)
    {
      ViewModel = viewModel;
      OperationType = "Element";
      From = @from;
      To = to;
    }

    /// <summary>
    /// Current parent Guid, may be null when parent is ContentContainer
    /// </summary>
    public Guid? From { get; set; }

    /// <summary>
    /// Future parent Guid, may be null when parent is ContentContainer
    /// </summary>
    public Guid? To { get; set; }

    /// <seealso cref="Operation.Inverse()"/>
    public override Operation Inverse()
    {
      // The inverse swaps the parents and keeps ID and History.
      return new ContentItemParentChangeOperation((Owner as InteractingUser), ViewModel, Guid, To, From)
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    /// <seealso cref="Operation.Execute()"/>
    public override void Execute()
    {
      // A null To clears the parent. Otherwise the parent is looked up by GUID now, so it must
      // exist at execution time. A missing Element is reported and left alone.
      ContentItem element = Element;
      if (element == null)
      {
        History.Fail("ContentItemParentChangeOperation: Element does not exist anymore.");
        return;
      }
      element.Parent = To.HasValue ? ViewModel.GetContentItemByGUID(To.Value) : null;
    }

    /// <seealso cref="Operation.Clone()"/>
    public override object Clone()
    {
      // Shallow copy: the clone shares ViewModel with this operation.
      return MemberwiseClone();
    }

    /// <seealso cref="Operation.OnGetBounds()"/>
    public override Rect OnGetBounds()
    {
      if (Element != null)
      {
        return Element.Bounds;
      }
      // A missing item is reported, and an empty Rect is returned.
      History.Fail("ContentItemParentChangeOperation: Element does not exist anymore.");
      return new Rect();
    }

    /// <seealso cref="Operation.OnGetConvexHull()"/>
    public override PolygonRegion OnGetConvexHull()
    {
      // The hull is the item's bounding rectangle.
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
      // N.A. marks an item that is no longer in the view model. A null From or To prints as empty.
      return base.ToString() + " Element[" + (Element == null ? "N.A." : Element.GUID.ToString()) + "] DependentOn[" + dependentToString + "] From [" + From + "] To [" + To + "]";
    }
  }
}
