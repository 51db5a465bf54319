/*
 * Records a change of the icon at a connection's target end as an undoable operation storing the
 * previous and new icon strings. Execute sets TargetIcon to To. Inverse produces the same kind of
 * operation with the two values swapped, so executing it puts the old icon back. Bounds are the
 * smallest rectangle that covers the origin and target items, resolved by GUID, and the convex
 * hull wraps that rectangle as a polygon.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;

namespace Pinboard.Undo.Operations
{
  public class ConnectionTargetIconChangeOperation : Operation, IConnectionOperation
  {
    /// <summary>
    /// Constructs a new instance of the ConnectionTargetIconChangeOperation class.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="connection">The connection that's changed</param>
    /// <param name="from">Old value</param>
    /// <param name="to">New value</param>
    public ConnectionTargetIconChangeOperation(InteractingUser owner, ViewModel viewModel, ItemConnection connection, string from, string to) : base(owner)
    {
      ViewModel = viewModel;
      Connection = connection;
      OperationType = "Element";
      From = from;
      To = to;
    }

    public ItemConnection Connection { get; set; }

    /// <summary>
    /// Gets or sets the view model in which the element is located
    /// </summary>
    public ViewModel ViewModel { get; private set; }

    public string From { get; set; }

    public string To { get; set; }

    public Guid Uid { get; set; }

    public override Operation Inverse()
    {
      // The inverse carries over ID and History and is flagged IsInverse; only From and To trade
      // places.
      return new ConnectionTargetIconChangeOperation((Owner as InteractingUser), ViewModel, Connection, To, From)
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    public override void Execute()
    {
      Connection.TargetIcon = To;
    }

    public override object Clone()
    {
      // A shallow copy: the clone points to the same Connection and ViewModel as this operation.
      return MemberwiseClone();
    }

    public override Rect OnGetBounds()
    {
      // Targeted contentitem units (2 total) + Union.
      ContentItem origin = this.ViewModel.GetContentItemByGUID(Connection.OriginGUID, true);
      ContentItem target = this.ViewModel.GetContentItemByGUID(Connection.TargetGUID, true);

      // If one of the two items no longer resolves, the bounds fall back to the base class result.
      if (origin == null || target == null)
      {
        return base.OnGetBounds();
      }

      // For example, origin (5,5,10,10) and target (0,20,4,4) union to (0,5,15,19).
      var newRect = new Rect(origin.Bounds.TopLeft, origin.Bounds.BottomRight);
      newRect.Union(target.Bounds);
      return newRect;
    }

    public override PolygonRegion OnGetConvexHull()
    {
      return new PolygonRegion(GetBounds());
    }

    public override string ToString()
    {
      string dependentToString = "";
      if (DependentOn != null)
      {
        dependentToString = DependentOn.ID.ToString();
      }
      // When there is no DependentOn, that field is left empty in the returned text.
      return base.ToString() + " Connection[" + Connection + "] DependentOn[" + dependentToString + "] From [" + From + "] To [" + To + "]";
    }
  }
}
