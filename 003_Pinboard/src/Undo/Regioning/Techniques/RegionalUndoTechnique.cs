using System;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.Undo.Regioning.Techniques
{
  /// <summary>
  /// Defines the useful variables and methods that a method needs when replacing the current undo technique
  /// </summary>
  public abstract class RegionalUndoTechnique : IDisposable
  {

    /// <summary>
    /// The MainWindow pointer
    /// </summary>
    protected MainWindow MainWindow;
    /// <summary>
    /// The history region manager
    /// </summary>
    protected HistoryRegionManager RegionManager;

    /// <summary>
    /// Constructs a new instance of the regional undo technique
    /// </summary>
    /// <param name="manager">The history region manager that the undo should belong to</param>
    protected RegionalUndoTechnique(HistoryRegionManager manager)
    {
      // Captured once at construction. The cast throws if the main window is not a MainWindow.
      MainWindow = (MainWindow) Application.Current.MainWindow;
      RegionManager = manager;
    }

    /// <summary>
    /// Extend this method such that it creates a polygon region of the empty space it desires for this history manager
    /// </summary>
    /// <param name="device">The interacting user that it will base its space on, if applicable</param>
    /// <returns>null if not overridden, otherwise a polygon</returns>
    public virtual PolygonRegion CreateRegion(InteractingUser device)
    {
      // default is null here. HistoryRegionManager stores this result and later calls Clear and
      // AddPointRange on it, so subclasses are expected to override.
      return default;
    }

    /// <summary>
    /// Releases dependencies held onto
    /// </summary>
    public virtual void Dispose()
    {
    }
  }
}
