/*
 * Builds a user's undo region as the bounds of the one page lying under a fixed point of the wall
 * view: horizontally at the quick access bar's position, vertically at half the main window's
 * height.
 */
using System;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Regioning.Techniques
{
  /// <summary>
  /// C06-03 Undo technique where the region of the undo is restricted to a page
  /// </summary>
  public class RegionalPageUndo : RegionalUndoTechnique
  {
    /// <summary>
    /// constructs a regionalpageundo
    /// </summary>
    /// <param name="manager">HistoryRegionManager</param>
    public RegionalPageUndo(HistoryRegionManager manager) : base(manager)
    {
    }

    /// <seealso cref="RegionalUndoTechnique"/>
    public override PolygonRegion CreateRegion(InteractingUser device)
    {
      var mainWindow = Application.Current.MainWindow as MainWindow;
      if (mainWindow == null)
      {
        // Without a main window there is nothing to map, so an empty region is returned.
        return new PolygonRegion();
      }

      double xc = MainWindow.QuickAccessBarContent.Position;

      // The point is translated from wall-view coordinates into window coordinates, then converted
      // into content-container space, where pages are laid out.
      var transformed = mainWindow.uxMainView.uxWallView.TranslatePoint(new Point(xc, mainWindow.Height / 2), mainWindow);
      var wallViewSpaced = mainWindow.uxMainView.uxWallView.PointToContentContainerSpace(transformed);
      
      Tuple<int, int> pageCoordinates =
        ViewModelManager.Instance.ActiveViewModel.PageManagerVM.GetPageCoordinatesAt(wallViewSpaced);
      // The page's row and column indices are turned back into a rectangle, which becomes the
      // region.
      var poly = new PolygonRegion(ViewModelManager.Instance.ActiveViewModel.PageManagerVM.GetPageBoundsAt(pageCoordinates.Item1, pageCoordinates.Item2));

      return poly;
    }
  }
}
