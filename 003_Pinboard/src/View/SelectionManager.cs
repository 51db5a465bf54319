/*
 * Keeps selection state per touch device: each device maps to at most one Selection and, while a
 * lasso is drawn, to a Selector that feeds hit-tested elements into that selection. A lasso runs
 * StartPossibleSelection, then AddPoint for each input point, then CompleteSelection, which drops
 * the selector and finishes the selection if it is not empty. SelectItems and SelectSingleItem
 * build an already finished selection from given items. Multi-touch devices are handled as one
 * group: clearing for any multi-touch device clears the selections and selectors of every
 * multi-touch device, while other device types clear only their own.
 */
using InputFramework.DeviceDriver;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.View.ContentMenu;
using Pinboard.View.Selections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Pinboard.View
{
    public class SelectionManager
    {
        /// <summary>
        /// One selection per device; Dictionary.Add throws on a duplicate device, so every adding
        /// method clears that device first.
        /// </summary>
        private Dictionary<WPFTouchPointDevice, Selection> _activeSelections = new Dictionary<WPFTouchPointDevice, Selection>();
        private Dictionary<WPFTouchPointDevice, Selector> _activeSelectors = new Dictionary<WPFTouchPointDevice, Selector>();

        public SelectionManager(Canvas itemCanvas, Canvas groupCanvas, Canvas selectionCanvas, Canvas menuCanvas, Func<ContentItem, ISelectable> getSelectable)
        {
            ItemCanvas = itemCanvas;
            GroupCanvas = groupCanvas;
            SelectionCanvas = selectionCanvas;
            MenuCanvas = menuCanvas;
            GetSelectable = getSelectable;
        }

        public Canvas ItemCanvas { get; set; }
        public Canvas GroupCanvas { get; private set; }
        public Canvas SelectionCanvas { get; set; }
        public Canvas MenuCanvas { get; set; }
        public Func<ContentItem, ISelectable> GetSelectable { get; private set; }

        public IEnumerable<Selection> Selections
        {
            get
            {
                return _activeSelections.Values;
            }
        }

        /// <summary>
        /// Begins a possible selection of items. Must not be finished and may turn into an item selection after complete selection or after the selection of a single group.
        /// </summary>
        public void StartPossibleSelection(WPFTouchPointDevice device)
        {
            // Clearing first keeps the Add calls below from hitting an existing key; for a
            // multi-touch device it also drops all other multi-touch devices' selections and
            // selectors.
            ClearSelectionInternal(device);
            ClearSelectorInternal(device);
            // The same adorner is stored as the device's selection and handed to the Selector as
            // its target, so lasso hits land directly in the displayed selection.
            var selector = new SelectionAdorner(SelectionCanvas, MenuCanvas, GetSelectable);
            _activeSelections.Add(device, selector);
            var selectorInst = new Selector(ItemCanvas, GroupCanvas, MenuCanvas, selector);
            _activeSelectors.Add(device, selectorInst);
        }

        public void AddPoint(UIElement pointSpace, WPFTouchPointDevice device, Point p)
        {
            if (_activeSelectors.ContainsKey(device))
            {
                // The point is converted from the caller's element into ItemCanvas coordinates
                // before the selector sees it; points from a device with no active selector are
                // ignored.
                p = pointSpace.TranslatePoint(p, ItemCanvas);
                _activeSelectors[device].AddPoint(p);
            }
        }

        /// <summary>
        /// Complete an item selection and create the selected GUI element.
        /// </summary>
        /// <returns>true if the selection contains at least one element</returns>
        public bool CompleteSelection(WPFTouchPointDevice device)
        {
            if (_activeSelectors.ContainsKey(device))
            {
                // The selection is read before the selector is removed; it stays in the active
                // selections even when empty, but is finished only when it holds elements.
                var selection = _activeSelectors[device].Selection;
                _activeSelectors[device].FinishSelection();
                ClearSelectorInternal(device);
                if (!selection.IsEmpty)
                {
                    selection.FinishSelection();
                    return true;
                }
            }

            return false;
        }

        public SelectionAdorner SelectSingleItem(WPFTouchPointDevice device, ISelectable selectable)
        {
            return SelectItems(device, new List<ISelectable>() { selectable });
        }

        /// <summary>
        /// Selects the given items and displays their selection border.
        /// </summary>
        public SelectionAdorner SelectItems(WPFTouchPointDevice device, IEnumerable<ContentItem> items)
        {
            // GetSelectable maps each item lazily, as SelectItems loops over the result.
            IEnumerable<ISelectable> selectables = items.Select((item) => GetSelectable(item));
            return SelectItems(device, selectables);
        }

        public SelectionAdorner SelectItems(WPFTouchPointDevice device, IEnumerable<ISelectable> selectables)
        {
            ClearSelectionInternal(device);
            ClearSelectorInternal(device);
            var selection = new SelectionAdorner(SelectionCanvas, MenuCanvas, GetSelectable);
            _activeSelections.Add(device, selection);
            MainView.Instance.uxWallView.GroupManager.SetGroupInactiveIfNoInteraction(device);
            // Elements are all added before FinishSelection is called once on the complete set.
            foreach (var item in selectables)
                selection.AddElement(item);
            selection.FinishSelection();

            return selection;
        }

        public void HijackSelection(Selection selection, WPFTouchPointDevice device)
        {
            // The selection is moved to the new device: it is removed from its old key without
            // Clear so it is not discarded, then the new device's selections are cancelled, then
            // it is re-added. If the old and new device are the same, removing first stops the
            // cancel step from clearing it.
            WPFTouchPointDevice oldDevice = GetDeviceOfSelection(selection);
            _activeSelections.Remove(oldDevice);
            CancelActiveSelection(device);
            _activeSelections.Add(device, selection);
        }

        public void CancelActiveSelection(WPFTouchPointDevice invokingDevice)
        {
            // Same device grouping as ClearSelectionInternal, but active selectors are left in
            // place.
            if (invokingDevice.DeviceType == DeviceType.MultiTouch)
            {
                foreach (var otherDevice in _activeSelections.Keys.Where((s) => s.DeviceType == DeviceType.MultiTouch).ToList())
                {
                    ClearSelectionInternalByDevice(otherDevice);
                }
            }
            else
            {
                ClearSelectionInternalByDevice(invokingDevice);
            }
        }

        public void CancelActiveSelectionIfViewerNotPartOfSelection(WPFTouchPointDevice device, ISelectable selectable)
        {
            // Clears only when the device has a selection that does not contain the given
            // selectable.
            if (_activeSelections.ContainsKey(device) && !_activeSelections[device].ContainsElement(selectable))
            {
                ClearSelectionInternal(device);
            }
        }

        public void ClearSelection(Selection s)
        {
            WPFTouchPointDevice dev = null;
            // Finds the device holding this selection by a linear scan; if none holds it, nothing
            // is cleared.
            foreach (var device in _activeSelections.Keys)
            {
                if (_activeSelections[device].Equals(s))
                {
                    dev = device;
                }
            }

            if (dev != null)
            {
                ClearSelectionInternal(dev);
            }
        }

        public void CleanUp()
        {
            // Canvas children are cleared and the dictionaries replaced, without calling Clear or
            // FinishSelection on any stored selection or selector.
            MenuCanvas.Children.Clear();
            SelectionCanvas.Children.Clear();
            _activeSelections = new Dictionary<WPFTouchPointDevice, Selection>();
            _activeSelectors = new Dictionary<WPFTouchPointDevice, Selector>();
        }

        private WPFTouchPointDevice GetDeviceOfSelection(Selection selection)
        {
            foreach (var device in _activeSelections.Keys)
            {
                if (_activeSelections[device].Equals(selection))
                {
                    return device;
                }
            }
            return null;
        }

        private void ClearSelectionInternal(WPFTouchPointDevice device)
        {
            if (device.DeviceType == DeviceType.MultiTouch)
            {
                foreach (var otherDevice in _activeSelections.Keys.Where((s) => s.DeviceType == DeviceType.MultiTouch).ToList())
                {
                    ClearSelectionInternalByDevice(otherDevice);
                }
            }
            else
            {
                ClearSelectionInternalByDevice(device);
            }
        }

        private void ClearSelectionInternalByDevice(WPFTouchPointDevice device)
        {
            if (_activeSelections.ContainsKey(device))
            {
                // Clear is called on the selection before it is removed.
                _activeSelections[device].Clear();
                _activeSelections.Remove(device);
            }
        }

        private void ClearSelectorInternal(WPFTouchPointDevice device)
        {
            if (device.DeviceType == DeviceType.MultiTouch)
            {
                // Multi-touch selectors are removed without FinishSelection being called on them.
                foreach (var otherDevice in _activeSelectors.Keys.Where((s) => s.DeviceType == DeviceType.MultiTouch).ToList())
                {
                    _activeSelectors.Remove(otherDevice);
                }
            }
            else
            {
                ClearSelectorInternalByDevice(device);
            }
        }

        private void ClearSelectorInternalByDevice(WPFTouchPointDevice device)
        {
            if (_activeSelectors.ContainsKey(device))
            {
                _activeSelectors.Remove(device);
            }
        }
    }
}
