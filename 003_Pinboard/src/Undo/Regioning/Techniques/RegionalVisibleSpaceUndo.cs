using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Regioning.Techniques
{
  /// <summary>
  /// C06-01 Undo technique where the undo region is the user's visible space
  /// </summary>
  public class RegionalVisibleSpaceUndo : RegionalUndoTechnique
  {
    /// <summary>
    /// creates a new regionalvisiblespaceundo
    /// </summary>
    /// <param name="manager">HistoryRegionManager of RegionalPageUndo</param>
    public RegionalVisibleSpaceUndo(HistoryRegionManager manager) : base(manager)
    {
    }

    /// <seealso cref="RegionalUndoTechnique"/>
    public override PolygonRegion CreateRegion(InteractingUser device)
    {
      // Without a MainWindow, an empty region is returned. The region depends only on the view, so
      // device is not used.
      var mainWindow = Application.Current.MainWindow as MainWindow;
      if (mainWindow == null)
      {
        return new PolygonRegion();
      }

      // The view's own corners, (0,0) to its actual size, in view coordinates.
      var topLeft = new Point(0,0);
      var bottomRight = new Point(mainWindow.uxMainView.uxWallView.ActualWidth, mainWindow.uxMainView.uxWallView.ActualHeight);

      // transform this into wall view space so that it is constantly in scale with the pinboard model
      var topLeftWallView = mainWindow.uxMainView.uxWallView.PointToContentContainerSpace(topLeft);
      var bottomRightWallView = mainWindow.uxMainView.uxWallView.PointToContentContainerSpace(bottomRight);

      // create bounds with those
      var visibleSpace = new Rect(topLeftWallView, bottomRightWallView);
      
      // Rect(Point, Point) builds the smallest rectangle containing both points, so the order of
      // the corners does not matter.
      var region = new PolygonRegion(visibleSpace);

      return region;
    }
  }
}
