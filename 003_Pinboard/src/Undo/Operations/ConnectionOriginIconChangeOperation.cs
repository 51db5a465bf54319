/*
 * Records a change of the icon shown at a connection's origin end as an undoable operation holding
 * the old and new icon strings. Execute assigns To to OriginIcon. Inverse returns a copy with From
 * and To exchanged, so executing it restores the previous icon. Bounds cover both connected items,
 * found by GUID in the view model and joined with Union, and the convex hull is that rectangle as
 * a polygon.
 */
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using System;
using System.Windows;

namespace Pinboard.Undo.Operations
{
  public class ConnectionOriginIconChangeOperation : Operation, IConnectionOperation
  {
    /// <summary>
    /// Constructs a new instance of the ConnectionOriginIconChangeOperation class.
    /// </summary>
    /// <param name="owner">InteractingUser</param>
    /// <param name="connection">The connection that's changed</param>
    /// <param name="from">Old value</param>
    /// <param name="to">New value</param>
    public ConnectionOriginIconChangeOperation(InteractingUser owner, ViewModel viewModel, ItemConnection connection, string from, string to) : base(owner)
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
      // Keeping the same ID and History while setting IsInverse marks the result as this
      // operation's inverse; only the direction of the change is reversed.
      return new ConnectionOriginIconChangeOperation((Owner as InteractingUser), ViewModel, Connection, To, From)
      {
        ID = ID,
        History = History,
        IsInverse = true
      };
    }

    public override void Execute()
    {
      Connection.OriginIcon = To;
    }

    public override object Clone()
    {
      // The copy is shallow: Connection and ViewModel refer to the same objects as in the
      // original.
      return MemberwiseClone();
    }

    public override Rect OnGetBounds()
    {
      // Targeted contentitem units (2 total) + Union.
      ContentItem origin = this.ViewModel.GetContentItemByGUID(Connection.OriginGUID, true);
      ContentItem target = this.ViewModel.GetContentItemByGUID(Connection.TargetGUID, true);

      // When an end item cannot be resolved, the base class bounds are used instead.
      if (origin == null || target == null)
      {
        return base.OnGetBounds();
      }

      // Starts from the origin's rectangle and grows it to include the target, so the result
      // encloses both ends.
      var newRect = new Rect(origin.Bounds.TopLeft, origin.Bounds.BottomRight);
      newRect.Union(target.Bounds);
      return newRect;
    }

    public override PolygonRegion OnGetConvexHull()
    {
      // The hull is no tighter than the rectangle that GetBounds returns.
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
