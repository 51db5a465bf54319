using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using InputFramework.MultiUserControls.Input.Tools;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.Undo.Regioning.Techniques;

namespace Pinboard.Undo.Regioning
{
  /// <summary>
  /// Selects a region  from the mouse cursor or any other point on the screen to determine which part should be undone. This class registers devices on 
  /// ink input add and keeps track of which device is currently active and how tthe region should be
  /// </summary>
  public class HistoryRegionManager : IDisposable
  {

    private readonly MainWindow _mainWindow;
    private readonly Pinboard.Undo.Regioning.Techniques.RegionalUndoTechnique _currentTechnique;
    private readonly Dictionary<InteractingUser, PolygonRegion> _currentSelectedRegion = new Dictionary<InteractingUser, PolygonRegion>();
    private readonly HistoryManager _historyManager;
    

    /// <summary>
    /// Constructs a new instance of the history region manager with the specified history manager
    /// </summary>
    /// <param name="manager">HistoryManager</param>
    public HistoryRegionManager(HistoryManager manager)
    {
      _historyManager = manager;
      // The cast throws if the application's main window is not a MainWindow.
      _mainWindow = (MainWindow) Application.Current.MainWindow;

      // Only PageUndo and VisibleSpaceUndo assign a technique. The AddUser calls below need one to
      // be set.
      switch (manager.UndoTechnique)
      {
        case UndoTechnique.PageUndo:
          _currentTechnique = new RegionalPageUndo(this);
          break;
        case UndoTechnique.VisibleSpaceUndo:
          _currentTechnique = new RegionalVisibleSpaceUndo(this);
          break;
      }

      // Users of devices that already exist get a region now. Devices added later are handled
      // through DeviceAdded.
      foreach (var device in _mainWindow.InkInputManager.Devices)
      {
        AddUser(device.Device.User);
      }
      // The single-user-mode user always gets an entry. AddUser ignores users that are already
      // present.
      AddUser(InteractingUser.SingleUserModeUser);

      _mainWindow.InkInputManager.DeviceAdded += OnDeviceAdded;
    }

    /// <summary>
    /// The current technique the position is determined with
    /// </summary>
    public RegionalUndoTechnique CurrentTechnique => _currentTechnique;

    /// <summary>
    /// The reference to the history manager
    /// </summary>
    public HistoryManager HistoryManager => _historyManager;

    /// <summary>
    /// The dictionary from Interacting User to Polygon region
    /// </summary>
    public Dictionary<InteractingUser, PolygonRegion> CurrentSelectedRegion => _currentSelectedRegion;


    /// <summary>
    /// Updates the region of the interacting user and notifies the
    /// </summary>
    /// <param name="device"></param>
    /// <param name="region"></param>
    public void UpdateRegion(InteractingUser device, PolygonRegion region)
    {
      // Unknown users are logged and ignored, never added here.
      if (!_currentSelectedRegion.ContainsKey(device))
      {
        Trace.TraceError($"UpdateRegion: InteractingUser {device.Name} does not exist in currently selected region");
        return;
      }
      // If the region is unchanged, nothing is copied and no notification is raised.
      if (!Equals(_currentSelectedRegion[device], region))
      {
        // Copies the points into the existing region object instead of replacing it. GrabRegion
        // relies on this: the receiver gets its own copy before the holder's region is emptied.
        _currentSelectedRegion[device].Clear();
        _currentSelectedRegion[device].AddPointRange(region.Points);
      }
      else
      {
        return;
      }

      _historyManager.NotifyCanUndoRedoChanged();
    }

    /// <summary>
    /// Updates the region with a fresh range obtained from the current method defined by the current undo technique
    /// </summary>
    /// <param name="device">InteractingUser</param>
    public void UpdateRegion(InteractingUser device)
    {
      if (!_currentSelectedRegion.ContainsKey(device))
      {
        Trace.TraceError($"UpdateRegion: InteractingUser {device.Name} does not exist in currently selected region");
        return;
      }
      PolygonRegion region = _currentTechnique.CreateRegion(device);
      _currentSelectedRegion[device].Clear();
      _currentSelectedRegion[device].AddPointRange(region.Points);
      // Notifies even when the new points equal the old ones.
      _historyManager.NotifyCanUndoRedoChanged();
    }

    /// <summary>
    /// Updates all regions
    /// </summary>
    public void UpdateRegions()
    {
      // Only users of devices are refreshed. The single-user-mode entry keeps its region unless
      // that user also owns a device.
      foreach (var device in _mainWindow.InkInputManager.Devices)
      {
        UpdateRegion(device.Device.User);
      }
    }
    

    /// <summary>
    /// grabs the region of another device
    /// </summary>
    /// <param name="firstDevice">The device that holds it</param>
    /// <param name="secondDevice">The object that will obtain it</param>
    public void GrabRegion(InteractingUser firstDevice, InteractingUser secondDevice)
    {
      // The order matters: copy to the receiver first, then empty the holder. The indexer throws
      // KeyNotFoundException if firstDevice has no entry.
      UpdateRegion(secondDevice, CurrentSelectedRegion[firstDevice]);
      UpdateRegion(firstDevice, new PolygonRegion());
    }

    /// <summary>
    /// Disposes the class
    /// </summary>
    public void Dispose()
    {
      _currentTechnique.Dispose();
      _currentSelectedRegion.Clear();
      // Unsubscribing stops devices added later from being registered after disposal.
      _mainWindow.InkInputManager.DeviceAdded -= OnDeviceAdded;
    }


    private void AddUser(InteractingUser user)
    {
      if (!_currentSelectedRegion.ContainsKey(user))
      {
        // Each user's region is created once; later changes copy points into this same object.
        _currentSelectedRegion.Add(user, _currentTechnique.CreateRegion(user));
      }
    }

    private void OnDeviceAdded(object sender, InputDeviceHandlerEventArgs e)
    {
      AddUser(e.Device.Device.User);
    }

  }
}
