using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using KinectNetworkLibrary;
using Qualadex.Pages;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Qualadex.UndoRedo.Regioning
{
    /// <summary>
    /// The tracking undo undo technique clusters undo operations based on the the user interaction area.
    /// </summary>
    public class RegionalTrackingUndo : RegionalUndoTechnique
    {
        // whiteboard is 4.5m wide meaning 2.25m to every side
        public const double FOV = 45;
        /// <summary>
        /// FOV is used in degrees. AbsoluteX is multiplied by the pixel width to get a screen X.
        /// 4.5 m over 3072 pixels is about 1.465 mm per pixel.
        /// </summary>
        public const double WHITEBOARD_WIDTH_METERS = 4.5;
        public const double WHITEBOARD_WIDTH_PIXELS = 3072;
        /// <summary>
        /// Y_OFFSET insets the region from the top and bottom of the canvas in screen pixels.
        /// PIXEL_THRESHOLD is the edge movement in canvas units below which a new position is
        /// ignored.
        /// </summary>
        public const double Y_OFFSET = 5;
        public const double PIXEL_THRESHOLD = 15;

        private System.Random _random;
        private TCPClient _receiver;
        /// <summary>
        /// Latest packet per tracking ID, overwritten on each update. _deviceMapping links tracking
        /// IDs to users, with at most one ID per user.
        /// </summary>
        private Dictionary<int, KinectPositionData> _lastPositionData;
        private Dictionary<int, InteractingUser> _deviceMapping;
        private DateTime _lastPackage;

        /// <summary>
        /// Creates a new instance of the tracking undo technique.
        /// </summary>
        /// <param name="manager">HistoryRegionManager</param>
        public RegionalTrackingUndo(HistoryRegionManager manager)
            : base(manager)
        {
            _random = new Random();
            _lastPositionData = new Dictionary<int, KinectPositionData>();
            _deviceMapping = new Dictionary<int, InteractingUser>();

            _lastPackage = DateTime.Now;

            // A failed connection is only traced. Construction goes on and the touch handler is
            // still attached.
            _receiver = new TCPClient("localhost", 1234);
            _receiver.Connect();
            if (!_receiver.Connected)
            {
                System.Diagnostics.Trace.WriteLine("UndoRegionTracking: Couldn't establish connection to server.");
            }
            _receiver.DataReceived += OnDataReceived;

            MainWindow window = (MainWindow)Application.Current.MainWindow;
            // Touches build the mapping from tracking ID to user; position packets for unmapped
            // IDs are ignored.
            window.PreviewTouchDown += OnPreviewTouchDown;
        }

        /// <summary>
        /// The tracking undo region technique does not create undo regions during interaction.
        /// </summary>
        /// <param name="device">Current input device</param>
        /// <returns>empty region</returns>
        public override PolygonRegion CreateRegion(InteractingUser device)
        { 
            // Regions of this technique come only from tracking packets through UpdateRegion.
            return new PolygonRegion();
        }

        /// <summary>
        /// Creates a new dynamic visualization for the undo tracking user region.
        /// </summary>
        /// <param name="device">owner of region</param>
        /// <returns>region visualization</returns>
        public override HistoryRegionControl CreateVisualization(InteractingUser device)
        {
            Brush color = InputDeviceColorScheme.Instance.Get(device.Devices.FirstOrDefault());
            // The outline moves with each accepted position packet and is smoothed with factor
            // 500.
            var vis = new Visualization.UserRegion(true, UserRegion.VisualStates.AlwaysInactive);
            vis.Lockable = false;
            vis.Owner = device;
            vis.RegionColor = color;
            vis.RegionThickness = 2;
            vis.Smoothable = true;
            vis.SmoothingFactor = 500;
            vis.HideTimeInSeconds = 0;
            return vis;
        }

        /// <summary>
        /// Called on dispose.
        /// </summary>
        public override void Dispose()
        {
            _receiver.Disconnect();
        }

        /// <summary>
        /// Resets mapping between users and input devices.
        /// </summary>
        public void ResetDeviceMappings()
        {
            // Users get mapped again by their next touch.
            _deviceMapping.Clear();
        }

        /// <summary>
        /// Event hanlder that is called when data was received by the tracking system.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="args">event arguments</param>
        private void OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            if (args.Data as KinectPositionData != null)
            {
                var data = (KinectPositionData)args.Data;
                // Kept even for unmapped IDs, so a later touch can be matched against the last
                // known position.
                lock (_lastPositionData)
                {
                    if (_lastPositionData.ContainsKey(data.ID))
                    {
                        _lastPositionData[data.ID] = data;
                    }
                    else
                    {
                        _lastPositionData.Add(data.ID, data);
                    }
                }
                CalculateFieldOfView(data);
            }
            else if (args.Data as KinectLostUserData != null)
            {
                var data = (KinectLostUserData)args.Data;
                // Invoke blocks until the lambda has run, so the entry it reads is still present.
                // It is removed only after that.
                if (_deviceMapping.ContainsKey(data.ID))
                {
                    // Hide region if user is lost
                    DispachterInvoke(() =>
                    {
                        if (Application.Current == null && _deviceMapping.ContainsKey(data.ID))
                            return;
                        ((MainWindow)Application.Current.MainWindow).HistoryManager.HistoryRegionManager.Hide(_deviceMapping[data.ID]);
                    });
                    _deviceMapping.Remove(data.ID);
                }
            }
            else if (args.Data as KinectLostTrackingData != null)
            {
                DispachterInvoke(() =>
                {
                    if (Application.Current == null)
                        return;
                    // The selected region is applied again and shown in dark gray, not in the
                    // default brush used for position updates.
                    KinectLostTrackingData data = (KinectLostTrackingData)args.Data;
                    if (Application.Current.MainWindow != null && _deviceMapping.ContainsKey(data.ID))
                    {
                        var window = (MainWindow)Application.Current.MainWindow;
                        if (window.HistoryManager.HistoryRegionManager.CurrentSelectedRegion.ContainsKey(_deviceMapping[data.ID]))
                        {
                            var region = window.HistoryManager.HistoryRegionManager.CurrentSelectedRegion[_deviceMapping[data.ID]];
                            // Update and show region to fix position diviation
                            window.HistoryManager.HistoryRegionManager.UpdateRegion(_deviceMapping[data.ID], region);
                            window.HistoryManager.HistoryRegionManager.Show(_deviceMapping[data.ID], Brushes.DarkGray);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Calculates a new field of view for a KinectUser and updates the corresponding undo region.
        /// </summary>
        /// <param name="data">tracking data</param>
        private void CalculateFieldOfView(KinectPositionData data)
        {
            // Packets for IDs that no touch has mapped yet are dropped here.
            if (_deviceMapping.ContainsKey(data.ID))
            {
                DispachterInvoke(() =>
                {
                    // making sure MainWindow still exists when dispatcher threads are waiting after exiting the application
                    if (Application.Current == null || Application.Current.MainWindow == null)
                        return;
                    if (Application.Current.Dispatcher.HasShutdownStarted)
                        return;

                    var device = _deviceMapping[data.ID];

                    // convert z-Position and angle into horizontal area in pixels
                    double p_inmm = 1 / WHITEBOARD_WIDTH_PIXELS * WHITEBOARD_WIDTH_METERS * 1000;
                    // DistanceZ is treated as millimetres: the half-width is DistanceZ * tan(45°)
                    // / 1.465. At 500 that is about 341 pixels. At 2000 it is about 1365 minus
                    // ln(2) * 600 ≈ 416, so about 949.
                    double leftInPixel = data.DistanceZ * Math.Tan(FOV * (Math.PI / 180)) / p_inmm;
                    if (data.DistanceZ > 1000) // take fov correction into account
                        leftInPixel -= Math.Log(data.DistanceZ / 1000) * 600; // log is just a fit for the field of view curve

                    // Centred on the user: AbsoluteX 0.5 gives 1536, so at 500 mm the area spans
                    // about 1195 to 1877 screen pixels.
                    double left = data.AbsoluteX * WHITEBOARD_WIDTH_PIXELS - leftInPixel;
                    double right = data.AbsoluteX * WHITEBOARD_WIDTH_PIXELS + leftInPixel;

                    // update visualization by hiding and showing everytime a new position arrives
                    if (Application.Current.MainWindow == null)
                        return;
                    // Only the Y of these two points is used; X comes from the tracking data.
                    // Corners are built in screen space and then converted to canvas coordinates.
                    var upperLeft = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.PointToScreen(
                        new Point(0, 0));
                    var lowerRight = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.PointToScreen(
                        new Point(0, ((MainWindow)Application.Current.MainWindow).uxInkCanvas.ActualHeight));
                    var topLeft = new Point(left, upperLeft.Y + Y_OFFSET);
                    var topRight = new Point(right, upperLeft.Y + Y_OFFSET);
                    var bottomLeft = new Point(left, lowerRight.Y - Y_OFFSET);
                    var bottomRight = new Point(right, lowerRight.Y - Y_OFFSET);
                    topLeft = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.GetInnerCanvasPositionFromScreen(topLeft);
                    topRight = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.GetInnerCanvasPositionFromScreen(topRight);
                    bottomLeft = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.GetInnerCanvasPositionFromScreen(bottomLeft);
                    bottomRight = ((MainWindow)Application.Current.MainWindow).uxInkCanvas.GetInnerCanvasPositionFromScreen(bottomRight);
                    PolygonRegion region = new PolygonRegion();
                    region.AddPoint(topLeft);
                    region.AddPoint(topRight);
                    region.AddPoint(bottomRight);
                    region.AddPoint(bottomLeft);

                    // get current selected region and update x-coordinates
                    var win = (MainWindow)Application.Current.MainWindow;
                    // An exception thrown in this lambda is passed back by Dispatcher.Invoke and
                    // dropped by the catch in DispachterInvoke.
                    var currentRegion = win.HistoryManager.HistoryRegionManager.CurrentSelectedRegion[device];
                    // Only the horizontal edges are compared. Moves of 15 canvas units or less
                    // keep the current region, so the region is not redrawn for each packet.
                    if (Math.Abs(currentRegion.Bounds.Left - region.Bounds.Left) > PIXEL_THRESHOLD ||
                        Math.Abs(currentRegion.Bounds.Right - region.Bounds.Right) > PIXEL_THRESHOLD)
                    {
                        win.HistoryManager.HistoryRegionManager.UpdateRegion(device, region);
                        win.HistoryManager.HistoryRegionManager.Show(device, null);
                    }
                });
            }
        }

        /// <summary>
        /// Event handler to be called when a touch occured; maps input device and KinectUser since OnTouchDown 
        /// occurs before OnDataReceived.
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">event arguments</param>
        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            // map touch point to user if not already mapped
            var device = (WPFTouchPointDevice)e.Device;
            // The cast throws for touch devices of any other type. Users that already have a
            // tracking ID are not mapped again.
            if (!_deviceMapping.Values.Contains(device.User))
            {
                KinectPositionData[] positions;
                lock (_lastPositionData)
                {
                    positions = _lastPositionData.Values.ToArray();
                }
                foreach (var data in positions)
                {
                    // A zero AbsoluteX or AbsoluteZ is taken as no valid position.
                    if (!_deviceMapping.ContainsKey(data.ID) && data.AbsoluteX != 0 && data.AbsoluteZ != 0)
                    {
                        // Touch point in screen pixels, the same scale as AbsoluteX times the
                        // pixel width.
                        double interactionX = (double)Application.Current.MainWindow.PointToScreen(e.GetTouchPoint(Application.Current.MainWindow).Position).X;
                        // compare touch point x with derived x coordinates from kinect data
                        // and require the user to be near the interaction point in tracking volume
                        if (Math.Abs(data.AbsoluteX * WHITEBOARD_WIDTH_PIXELS - interactionX) < 200 && data.DistanceZ < 700)
                        {
                            // The first matching ID wins. For example, AbsoluteX 0.5 matches
                            // touches strictly between 1336 and 1736 when DistanceZ is under 700.
                            _deviceMapping.Add(data.ID, device.User);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to dispatch actions from non-Dispatcher-objects.
        /// </summary>
        /// <param name="action">action to invoke on the dispatcher</param>
        private void DispachterInvoke(Action action)
        {
            // Skipped when the application or its dispatcher is gone or shutting down; the action
            // then never runs.
            if (Application.Current == null || !Application.Current.Dispatcher.Thread.IsAlive || Application.Current.Dispatcher.HasShutdownStarted)
            {
                return;
            }
            try
            {
                // Synchronous: the calling thread waits until the action has run on the UI thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
            }
            catch (Exception)
            {
                // ignore the exception
            }

        }

        /// <summary>
        /// Generates some random test data with a random user.
        /// </summary>
        [Obsolete]
        private void GenerateData()
        {
            // Loops until the thread is interrupted while sleeping. IDs are only 1 or 2, and
            // AbsoluteZ is fixed at 0.5 so the nonzero check in OnPreviewTouchDown passes.
            var random = new Random();
            while (true)
            {
                // generating some random data
                int id = random.Next(1, 3);
                // select users moving in opposite directions
                var x = random.Next(3, 5) / 10.0 * id;
                // randomly select distance of user to screen
                double z = random.Next(500, 600);

                // stuffing it into a datatype and passing it to the dispatcher
                KinectPositionData data = new KinectPositionData();
                data.ID = id;
                data.AbsoluteX = x;
                data.AbsoluteZ = 0.5;
                data.DistanceZ = z;

                OnDataReceived(this, new DataReceivedEventArgs(data));

                try
                {
                    Thread.Sleep(100);
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
            }
        }
    }
}
