/*
 * Records a change of a connection's dash style as an undoable operation that holds the old and
 * new integer IDs. Execute writes To onto the connection. Inverse builds the same operation with
 * From and To swapped, so executing it writes the old value back. Bounds are the union of the
 * rectangles of the two items the connection joins, looked up by GUID, and the convex hull is that
 * rectangle turned into a polygon.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;

namespace Pinboard.Undo.Operations
{
  public class ConnectionDashStyleChangeOperation : Operation, IConnectionOperation
  {
    /// <summary>
    /// Constructs a new instance of the ConnectionDashStyleChangeOperation class.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="connection">The connection that's changed</param>
    /// <param name="from">Old value</param>
    /// <param name="to">New value</param>
    public ConnectionDashStyleChangeOperation(InteractingUser owner, ViewModel viewModel, ItemConnection connection, int from, int to) : base(owner)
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

    public int From { get; set; }

    public int To { get; set; }

    public Guid Uid { get; set; }

    public override Operation Inverse()
    {
      // The inverse copies ID and History from this operation and is flagged IsInverse; only the
      // value direction differs.
      return new ConnectionDashStyleChangeOperation((Owner as InteractingUser), ViewModel, Connection, To, From)
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    public override void Execute()
    {
      Connection.DashStyleID = To;
    }

    public override object Clone()
    {
      // MemberwiseClone is shallow, so the clone shares this operation's Connection and ViewModel
      // objects.
      return MemberwiseClone();
    }

    public override Rect OnGetBounds()
    {
      // Targeted contentitem units (2 total) + Union.
      ContentItem origin = this.ViewModel.GetContentItemByGUID(Connection.OriginGUID, true);
      ContentItem target = this.ViewModel.GetContentItemByGUID(Connection.TargetGUID, true);

      // If either end item is missing, the base class bounds are returned instead of a partial
      // union.
      if (origin == null || target == null)
      {
        return base.OnGetBounds();
      }

      // Union changes newRect in place; for example, origin (0,0,10,10) and target (20,5,10,10)
      // give (0,0,30,15).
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
      return base.ToString() + " Connection[" + Connection + "] DependentOn[" + dependentToString + "] From [" + From + "] To [" + To + "]";
    }
  }
}
