/*
 * Tracks finger contacts on the root in a dictionary that maps each touch device to its last
 * position in root coordinates. When enough contacts are down, navigation starts: each contact's
 * ink device is cancelled and the contact is captured to the root. From then on, a move of a
 * tracked contact pans by the shift of the contacts' centroid and zooms by the ratio of their mean
 * distance from it. Contacts leave on up or on losing capture, and navigation ends only when none
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Ink;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Input.PageManagerManipulation
{
    /// <summary>
    /// Finger navigation of a page manager's view: with two or more touch contacts down on the
    /// manipulation root (or one, when single-touch navigation is on) the contacts pan and pinch-
    /// zoom the view, and what their ink devices were drawing is cancelled. Pens and the mouse are
    /// left to the ink.
    /// </summary>
    public class MultiTouchBehavior : IDisposable
    {
        private readonly IPageManager _pageManager;
        private readonly InkInputManager _inkInputManager;
        private readonly UIElement _root;
        private readonly Dictionary<TouchDevice, Point> _contacts = new Dictionary<TouchDevice, Point>();
        private bool _isNavigating;

        public MultiTouchBehavior(IPageManager pageManager, InkInputManager inkInputManager)
        {
            this._pageManager = pageManager;
            this._inkInputManager = inkInputManager;
            this._root = pageManager.ManipulationRoot;

            this._root.PreviewTouchDown += this.OnPreviewTouchDown;
            this._root.PreviewTouchMove += this.OnPreviewTouchMove;
            this._root.PreviewTouchUp += this.OnPreviewTouchUp;
            this._root.LostTouchCapture += this.OnLostTouchCapture;
        }

        /// <summary>
        /// When true, a single finger pans instead of drawing.
        /// </summary>
        public bool IsSingleTouchNavigationEnabled { get; set; }

        /// <summary>
        /// Contacts needed before a gesture navigates.
        /// </summary>
        protected virtual int RequiredContacts => this.IsSingleTouchNavigationEnabled ? 1 : 2;

        public void Dispose()
        {
            this._root.PreviewTouchDown -= this.OnPreviewTouchDown;
            this._root.PreviewTouchMove -= this.OnPreviewTouchMove;
            this._root.PreviewTouchUp -= this.OnPreviewTouchUp;
            this._root.LostTouchCapture -= this.OnLostTouchCapture;
            this._contacts.Clear();
        }

        private static bool IsFinger(TouchDevice device)
        {
            // A plain touch device counts as a finger; a WPFTouchPointDevice counts only when its
            // device type is MultiTouch.
            return !(device is WPFTouchPointDevice pointDevice) || pointDevice.DeviceType == InputFramework.DeviceDriver.DeviceType.MultiTouch;
        }

        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (!IsFinger(e.TouchDevice) || !ViewManipulation.CanManipulate(this._pageManager))
            {
                return;
            }

            this._contacts[e.TouchDevice] = e.GetTouchPoint(this._root).Position;
            // Below the threshold the down is left unhandled, so a single finger still reaches the
            // ink. Once a further finger reaches the threshold, the loop below cancels whatever
            // that finger started.
            if (this._contacts.Count >= this.RequiredContacts)
            {
                if (!this._isNavigating)
                {
                    this._isNavigating = true;
                    foreach (TouchDevice contact in this._contacts.Keys.ToList())
                    {
                        this._inkInputManager?.CancelDevice(contact);
                        if (contact != e.TouchDevice)
                        {
                            contact.Capture(this._root);
                        }
                    }
                }

                // A finger that joins an already running gesture is captured and handled here too,
                // without cancelling ink again.
                e.TouchDevice.Capture(this._root);
                e.Handled = true;
            }
        }

        private void OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (!this._isNavigating || !this._contacts.ContainsKey(e.TouchDevice))
            {
                return;
            }

            e.Handled = true;
            if (!ViewManipulation.CanManipulate(this._pageManager))
            {
                return;
            }

            Point oldCenter = Centroid(this._contacts.Values);
            double oldSpread = Spread(this._contacts.Values, oldCenter);

            this._contacts[e.TouchDevice] = e.GetTouchPoint(this._root).Position;

            Point newCenter = Centroid(this._contacts.Values);
            double newSpread = Spread(this._contacts.Values, newCenter);

            // Example: fingers at (0,0) and (100,0) have centre (50,0) and spread 50. Moving the
            // second to (200,0) gives centre (100,0) and spread 100, so the view pans by (50,0)
            // and then zooms by 2 around (100,0).
            ViewManipulation.Pan(this._pageManager, newCenter - oldCenter);
            // Zoom needs at least two contacts and non-zero spreads. A lone contact always has
            // spread 0, and two fingers on the same point also give 0, so the ratio would be
            // undefined.
            if (this._contacts.Count >= 2 && oldSpread > 0 && newSpread > 0)
            {
                ViewManipulation.Zoom(this._pageManager, newSpread / oldSpread, newCenter);
            }
        }

        private void OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            this.RemoveContact(e.TouchDevice, e);
        }

        private void OnLostTouchCapture(object sender, TouchEventArgs e)
        {
            // A contact whose capture went to some other element is dropped from the gesture; a
            // contact whose capture is now held by the root stays tracked.
            if (this._isNavigating && e.TouchDevice.Captured != this._root)
            {
                this.RemoveContact(e.TouchDevice, null);
            }
        }

        private void RemoveContact(TouchDevice device, TouchEventArgs e)
        {
            if (!this._contacts.Remove(device))
            {
                return;
            }

            if (this._isNavigating)
            {
                if (e != null)
                {
                    e.Handled = true;
                }

                if (device.Captured == this._root)
                {
                    device.Capture(null);
                }
            }

            // After one of two fingers lifts, the remaining finger keeps panning, and the gesture
            // state resets only once the dictionary is empty.
            if (this._contacts.Count == 0)
            {
                this._isNavigating = false;
            }
        }

        private static Point Centroid(ICollection<Point> points)
        {
            return new Point(points.Average(p => p.X), points.Average(p => p.Y));
        }

        private static double Spread(ICollection<Point> points, Point center)
        {
            return points.Average(p => (p - center).Length);
        }
    }
}
