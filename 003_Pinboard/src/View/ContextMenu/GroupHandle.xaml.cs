/*
 * Builds a radial context menu for a group and turns its stack and group-style choices into events
 * that carry the touching device. The constructor creates the two extra commands first, then fills
 * the center, right and left slots. The left slot's list depends on whether the group is collapsed
 * and on the printing setting. Opening and closing the color palette brackets edits in an
 * undo-history batch, and all touch input on the handle is marked handled. Open, Close and Dispose
 * only switch the menu between unfolded and collapsed.
 */
using System;
using System.Windows;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.Common;
using InputFramework.MultiUserControls.Controls.ContextMenu;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.Properties;
using Pinboard.Undo;

namespace Pinboard.View.ContextMenu
{
    public partial class GroupHandle : ContextMenuHandle
    {
        /// <summary>
        /// Raised when the Pack or Unpack item runs, with arguments holding the device that
        /// triggered it.
        /// </summary>
        public delegate void StackEvent(object sender, DeviceEventArgs e);
        public event StackEvent StackGroup;

        public delegate void OverrideGroupStyleEvent(object sender, DeviceEventArgs e);
        /// <summary>
        /// Raised by the use-group-color item, with the triggering device in the arguments.
        /// </summary>
        public event OverrideGroupStyleEvent OverrideGroupStyle;

        public GroupHandle(int currentColor, bool isCollapsed)
        {
            InitializeComponent();
            // Lets the XAML bind to this handle's own command properties.
            DataContext = this;

            // Initialize additional commands
            CmdStack = new DelegateCommand();
            // The commands must exist before the menu items below are built, because each item
            // receives the command reference when constructed and would otherwise get null.
            CmdStack.CanExecuteTargets += OnCanExecuteStackCmd;
            CmdStack.ExecuteTargets += OnExecuteStackCmd;

            CmdOverrideGroupStyle = new DelegateCommand();
            CmdOverrideGroupStyle.CanExecuteTargets += OnCanExecuteOverrideGroupStyleCmd;
            CmdOverrideGroupStyle.ExecuteTargets += OnExecuteOverrideGroupStyleCmd;

            // Center button
            uxContextMenu.MenuItemTop = new GenericMenuItem(IconSet.Copy, CommonTx.SelectionContextMenu_Duplicate, "", CmdDuplicate);
            uxContextMenu.MenuItemHalfTop = new GenericMenuItem(IconSet.Copy, CommonTx.SelectionContextMenu_Copy, "", CmdCopy);
            uxContextMenu.MenuItemHalfBottom = new GenericMenuItem(IconSet.Cut, CommonTx.SelectionContextMenu_Cut, "", CmdCut);
            uxContextMenu.MenuItemBottom = new GenericMenuItem(IconSet.Delete, CommonTx.SelectionContextMenu_Delete, "", CmdRemove);

            // Top Right Button
            SkidMenuItem skidColor = new SkidMenuItem(IconSet.DrawingOptions, "palette", "", CmdColorChange);
            skidColor.SkidItemTemplate = (DataTemplate)FindResource("ColorSkidDataTemplate");
            // The palette entries are strings, so the current color index is passed in string form
            // to preselect it.
            string[] colors = (string[])FindResource("SkidDataColorStrings");
            skidColor.SkidItemsSource = colors;
            skidColor.InitialValue = currentColor.ToString();
            uxContextMenu.MenuItemRight = skidColor;

            // Expandable Button
            var ungroupSelection = new GenericMenuItem(IconSet.Ungroup, CommonTx.SelectionContextMenu_Ungroup, CommonTx.SelectionContextMenu_ToolTip_Break_Up_Group, CmdGroup);
            // Pack and Unpack share CmdStack. Only the icon and label reflect the collapsed flag,
            // and the handler just raises StackGroup.
            var expandableStackedMenuItems = new System.Collections.ObjectModel.ObservableCollection<GenericMenuItem>
             {
                  isCollapsed
                     ? new GenericMenuItem(IconSet.UnPack, CommonTx.SelectionContextMenu_Unpack, CommonTx.SelectionContextMenu_ToolTip_Unpack_Group, CmdStack)
                     : new GenericMenuItem(IconSet.Pack, CommonTx.SelectionContextMenu_Pack, CommonTx.SelectionContextMenu_ToolTip_Pack_Group, CmdStack)
             };

            // Ungroup is offered only for an expanded group. Example with printing on: expanded
            // gives Pack, Ungroup, group color, Export, Print, and collapsed gives Unpack, group
            // color, Export, Print.
            if (!isCollapsed)
            {
                expandableStackedMenuItems.Add(ungroupSelection);
            }

            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Chameleon, CommonTx.SelectionContextMenu_Use_Group_Color, CommonTx.SelectionContextMenu_ToolTip_Use_the_color_of_the_group, CmdOverrideGroupStyle));
            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Export, CommonTx.SelectionContextMenu_Export, CommonTx.SelectionContextMenu_ToolTip_Export_Selection, CmdExport));

            if (Settings.Default.EnablePrinting)
            {
                expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Print,
                    CommonTx.SelectionContextMenu_Print, CommonTx.SelectionContextMenu_ToolTip_Print_Selection, CmdPrint));
            }

            var expandableMenu = new ExpandableStackMenuItem(IconSet.MoreVertical, "", "");
            expandableMenu.ItemsSource = expandableStackedMenuItems;
            if (!isCollapsed)
            {
                // Centers the list on Ungroup, which is index 1 in the expanded case. A collapsed
                // group keeps the menu's default centering.
                expandableMenu.CenteredItemIndex = expandableStackedMenuItems.IndexOf(ungroupSelection);
            }            

            uxContextMenu.MenuItemLeft = expandableMenu;
            

            uxContextMenu.Unfolding += OnContextMenuOpening;
            uxContextMenu.Collapsing += OnContextMenuClosing;

            // Skid Handlers 
            AddHandler(SkidMenu.SkidOpenedEvent, new RoutedEventHandler(OnSkidMenuStateOpened));
            AddHandler(SkidMenu.SkidClosedEvent, new RoutedEventHandler(OnSkidMenuStateClosed));

            // Marking touch events handled stops them from bubbling to elements beneath the
            // handle.
            TouchDown += SetToHandled;
            TouchUp += SetToHandled;
            TouchMove += SetToHandled;
        }

        /// <summary>
        /// Only collapses the menu, the same as Close. No event handlers are detached.
        /// </summary>
        public void Dispose()
        {
            uxContextMenu.SelectHandleState = ContextMenuBase.State.Collapsed;
        }

        public void Open()
        {
            uxContextMenu.SelectHandleState = ContextMenuBase.State.Unfolded;
        }

        public void Close()
        {
            uxContextMenu.SelectHandleState = ContextMenuBase.State.Collapsed;
        }

        private void OnContextMenuClosing(object sender, EventArgs e) { }
        private void OnContextMenuOpening(object sender, EventArgs e) { }

        private void OnSkidMenuStateOpened(object sender, RoutedEventArgs e)
        {
            // Opening the palette starts a history batch for the current user and closing it ends
            // that batch, so the color changes made while it is open are grouped together. This
            // relies on each opened event being followed by a closed one.
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
        }

        private void OnSkidMenuStateClosed(object sender, RoutedEventArgs e)
        {
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        void SetToHandled(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
        
        public DelegateCommand CmdStack { get; set; }

        private bool OnCanExecuteStackCmd(object arg) { return true; }
        private void OnExecuteStackCmd(CommandParameterObject commandParameterObject)
        {
            // The device is cast to WPFTouchPointDevice, so the command throws
            // InvalidCastException if it was invoked with another device type.
            RaiseStackEvent((WPFTouchPointDevice) commandParameterObject.Device);
        }

        public DelegateCommand CmdOverrideGroupStyle { get; set; }

        private bool OnCanExecuteOverrideGroupStyleCmd(CommandParameterObject arg) { return true; }
        private void OnExecuteOverrideGroupStyleCmd(CommandParameterObject commandParameterObject)
        {
            RaiseOverrideGroupStyleEvent((WPFTouchPointDevice)commandParameterObject.Device);
        }

        private void RaiseStackEvent(WPFTouchPointDevice device)
        {
            // With no subscribers the command does nothing, and the null check avoids a
            // NullReferenceException.
            if (StackGroup != null)
            {
                StackGroup(this, new DeviceEventArgs(device));
            }
        }

        private void RaiseOverrideGroupStyleEvent(WPFTouchPointDevice device)
        {
            if (OverrideGroupStyle != null)
            {
                OverrideGroupStyle(this, new DeviceEventArgs(device));
            }
        }        
    }
}
