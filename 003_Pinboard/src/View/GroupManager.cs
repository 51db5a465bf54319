/*
 * Keeps a list of Group visuals, each tied to an ItemStack, and shows each one as a child of the
 * visualisation canvas. Callers add, extend, shrink and remove groups by their stack, and lookups
 * scan the list and match by Equals on stack, viewer or item. Each touch device can have one
 * active group, tracked by an ActiveObjectManager whose inactive event clears that group's Active
 * flag. Each Group receives callbacks into this manager (membership test, lookup, activation) plus
 * PileItems, RipItemOutOfStack and PageManager, so those should be set before AddGroup.
 */
using InputFramework.MultiUserControls.Ink;
using InputFramework.WPFDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pinboard.DataModel;
using Pinboard.Utilities;
using Pinboard.View.Connect;
using Vector = System.Windows.Vector;

namespace Pinboard.View
{
    public class GroupManager
    {
        #region members

        /// <summary>
        /// Groups in the order they were added; every lookup scans this list from the start, so
        /// when several groups share a stack the first one wins.
        /// </summary>
        private readonly List<Group> _groups = new List<Group>();
        /// <summary>
        /// Maps each touch device to the group it has activated.
        /// </summary>
        private ActiveObjectManager<Group> _activeObjectManager;

        #endregion

        #region initialisation

        /// <summary>
        /// The canvases, wall view and getSelectable are stored and handed on to every Group built
        /// later; cancelActiveSelection lets activation drop the device's current content
        /// selection.
        /// </summary>
        public GroupManager(Canvas visualisationCanvas, Canvas groupHandle, Canvas contentCanvas, WallView wallView,
            Action<WPFTouchPointDevice> cancelActiveSelection, Func<ContentItem, ISelectable> getSelectable)
        {
            _visualisationCanvas = visualisationCanvas;
            _groupHandle = groupHandle;
            _contentCanvas = contentCanvas;
            _wallView = wallView;
            _getSelectable = getSelectable;
            CancelActiveSelection = cancelActiveSelection;

            // Subscribing here means any group the manager reports as inactive gets its Active
            // flag reset by OnObjectSetInactive.
            _activeObjectManager = new ActiveObjectManager<Group>();
            _activeObjectManager.ObjectSetInactive +=
                OnObjectSetInactive;
        }
        #endregion

        #region properties

        public List<Group> Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Read when each group is constructed, so assigning it afterwards does not reach groups
        /// that already exist.
        /// </summary>
        public Action<ContentItem, ContentItem> PileItems { get; set; }
        public Action<ItemStack, ContentItem> RipItemOutOfStack { get; set; }

        public double PageHeight { get; set; }
        public PageManager PageManager { get; set; }

        private Action<WPFTouchPointDevice> CancelActiveSelection { get; }

        #endregion

        /// <summary>
        /// Creates the group visual for a stack and adds it to both the canvas and the list;
        /// nothing here prevents a second group for the same stack.
        /// </summary>
        public void AddGroup(ItemStack stack, List<MetaViewer> list)
        {
            var newGroup = new Group(
                stack,
                _visualisationCanvas,
                _groupHandle,
                _contentCanvas,
                PageManager,
                list,
                _getSelectable,
                IsInExistingGroup,
                GetGroup,
                ActivateGroup,
                PileItems,
                RipItemOutOfStack,
                _wallView);

            _visualisationCanvas.Children.Add(newGroup);
            _groups.Add(newGroup);
        }

        /// <summary>
        /// Forwards the viewers to every group whose stack equals the given one; if none matches,
        /// nothing happens.
        /// </summary>
        public void AddToGroup(ItemStack stack, List<MetaViewer> list)
        {
            foreach (var group in _groups)
            {
                if (group.ItemStack.Equals(stack))
                {
                    group.Add(list);
                }
            }
        }

        /// <summary>
        /// Disposes the first matching group and removes it from the list, then looks for the
        /// canvas child with that stack separately; if no child matches, the variable still holds
        /// the disposed group, so that instance is what gets removed from the canvas.
        /// </summary>
        public void RemoveGroup(ItemStack stack)
        {
            Group group = null;

            foreach (var tmpGroup in _groups)
            {
                if (tmpGroup.ItemStack.Equals(stack))
                {
                    group = tmpGroup;
                    break;
                }
            }

            if (group == null)
            {
                return;
            }

            group.Dispose();
            _groups.Remove(group);

            // Each canvas child is cast to Group, so the canvas is expected to hold only groups.
            foreach (Group child in _visualisationCanvas.Children)
            {
                if (child.ItemStack.Equals(stack))
                {
                    group = child;
                    break;
                }
            }

            _visualisationCanvas.Children.Remove(group);
        }

        public void RemoveFromGroup(ItemStack stack, List<MetaViewer> list)
        {
            foreach (var group in _groups)
            {
                if (group.ItemStack.Equals(stack))
                {
                    // Only viewers held in a ViewerContainer are removed; others are ignored.
                    // The stack itself is not disintegrated.
                    group.Remove(list.Where(viewer => viewer.MetaContainer is ViewerContainer)
                        .Select(viewer => viewer.MetaContainer as ViewerContainer)
                        .ToList(), disintegrateStack: false);
                }
            }
        }

        /// <summary>
        /// Counts both ordinary and temporary membership, unlike IsOrdinaryInExistingGroup.
        /// </summary>
        public bool IsInExistingGroup(MetaViewer viewer)
        {
            foreach (var group in _groups)
            {
                if (group.IsOrdinaryViewerOfGroup(viewer) || group.IsTemporaryViewerOfGroup(viewer))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInExistingGroup(ContentItem item)
        {
            foreach (var group in _groups)
            {
                if (group.IsOrdinaryItemOfGroup(item) || group.IsTemporaryItemOfGroup(item))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsOrdinaryInExistingGroup(MetaViewer viewer)
        {
            foreach (var group in _groups)
            {
                if (group.IsOrdinaryViewerOfGroup(viewer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes every group, then empties the list and removes all children of the canvas.
        /// </summary>
        public void CleanUp()
        {
            foreach (var group in _groups)
            {
                group.Dispose();
            }
            _groups.Clear();
            _visualisationCanvas.Children.Clear();
        }

        /// <summary>
        /// Steps run in order: the device's previous group is cleared, its connection handle
        /// removed and its selection cancelled before the new group is marked active and
        /// registered, so the old focus is released first.
        /// </summary>
        public void ActivateGroup(WPFTouchPointDevice device, Group group)
        {
            //if the group is activated by the same device already, nothing is to do
            if (IsActivatedBy(device, group)) return;

            //set the activated group of the device inactive if the actions were not activeGroup changing
            SetGroupInactiveIfNoInteraction(device);
            ConnectionHandleManager.Instance.RemoveConnectionHandle(device);
            //Set the currently active selection of device inactive
            CancelActiveSelection(device);

            // Set directly here; the reset to false happens in OnObjectSetInactive.
            group.Active = true;
            _activeObjectManager.ActivateObject(device, group);
        }

        /// <summary>
        /// Unlike the overload that takes a viewer, this one clears the device's group without
        /// checking which viewer was touched.
        /// </summary>
        public void SetGroupInactiveIfNoInteraction(WPFTouchPointDevice device)
        {
            SetGroupInactiveByDevice(device);
        }

        /// <summary>
        /// Raised when the currently active object should be set inactive because of lack of user interaction.
        /// </summary>
        /// <param name="device">The device from which the interaction comes</param>
        /// <param name="viewer">The viewer which raises the interaction setting the object inactive</param>
        public void SetGroupInactiveIfNoInteraction(WPFTouchPointDevice device, MetaViewer viewer)
        {
            // A device with no active group has nothing to clear.
            if (!_activeObjectManager.Contains(device)) return;

            // The active group stays active when the touched viewer is an ordinary member of it; a
            // temporary viewer does not keep it active.
            if (!_activeObjectManager.Get(device).IsOrdinaryViewerOfGroup(viewer)
                )
            {
                _activeObjectManager.ClearObject(device);
            }
        }

        /// <summary>
        /// Only a group that holds the viewer as an ordinary member gets smoothing registered;
        /// otherwise nothing happens.
        /// </summary>
        public void RegisterMoveOnViewer(MetaViewer viewer)
        {
            var corrGroup = GetCorrespondingGroup(viewer);
            corrGroup?.RegisterForPermanentSmoothing(viewer);
        }

        #region getter

        public Group GetGroup(ItemStack groupRepresentingStack)
        {
            foreach (var group in _groups)
            {
                if (group.ItemStack.Equals(groupRepresentingStack))
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first group whose ViewersInGroup contains a viewer equal to the given one,
        /// or null.
        /// </summary>
        public Group GetGroup(MetaViewer viewerWithinGroup)
        {
            foreach (var group in _groups)
            {
                foreach (var viewer in group.ViewersInGroup)
                {
                    if (viewer.Equals(viewerWithinGroup))
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the items of each group's stack and returns the first group containing the
        /// item, or null.
        /// </summary>
        public Group GetGroup(ContentItem item)
        {
            foreach (var group in _groups)
            {
                foreach (var itemInGroup in group.ItemStack.Stack)
                {
                    if (itemInGroup.Equals(item))
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The stroke is transformed separately for each group, using the wall view and that group,
        /// before hit testing; the result is an empty list when no group is crossed.
        /// </summary>
        public List<Group> GetCrossedGroups(Stroke stroke)
        {
            List<Group> crossedGroups = new List<Group>();

            foreach (var group in _groups)
            {
                if (group.IsGroupHit(stroke.DeepStrokeTransform(_wallView, group)))
                {
                    crossedGroups.Add(group);
                }
            }

            return crossedGroups;
        }

        #endregion
        #region private

        /// <summary>
        /// True only when the device has an entry and that entry is this group.
        /// </summary>
        private bool IsActivatedBy(WPFTouchPointDevice device, Group group)
        {
            return _activeObjectManager.Contains(device) && _activeObjectManager.Get(device) == group;
        }

        private void SetGroupInactiveByDevice(WPFTouchPointDevice device)
        {
            _activeObjectManager.ClearObject(device);
        }


        /// <summary>
        /// Handler for the manager's event; in this class it is the only place a group's Active
        /// flag is set back to false.
        /// </summary>
        private void OnObjectSetInactive(object sender, ActiveObjectManager<Group>.ObjectSetInactiveEventArgs e)
        {
            e.Object.Active = false;
        }

        /// <summary>
        /// Same test as IsOrdinaryInExistingGroup, but it returns the first matching group instead
        /// of a bool.
        /// </summary>
        private Group GetCorrespondingGroup(MetaViewer viewer)
        {
            foreach (var group in _groups)
            {
                if (group.IsOrdinaryViewerOfGroup(viewer))
                {
                    return group;
                }
            }
            return null;
        }

        #endregion

        private readonly WallView _wallView;
        private readonly Canvas _visualisationCanvas;
        private readonly Canvas _groupHandle;
        private readonly Canvas _contentCanvas;

        /// <summary>
        /// Passed to each new Group to resolve the selectable for a content item.
        /// </summary>
        private readonly Func<ContentItem, ISelectable> _getSelectable;
    }
}
