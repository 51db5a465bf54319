/*
 * Builds the radial context menu for a selection, choosing its entries from constructor flags. The
 * center slots hold duplicate, copy, cut and delete, and the right slot holds a color palette that
 * can be disabled. The left slot is an expandable list whose entries and centered item depend on
 * the group, edit, live and note-kind flags and on the printing setting. Opening the palette
 * brackets edits in an undo-history batch, touch input on the handle is marked handled, and the
 * group command's availability follows GroupOptionActivated.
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
using static Pinboard.ViewModel;

namespace Pinboard.View.ContextMenu
{
    public partial class SelectionHandle : ContextMenuHandle
    {
        /// <summary>
        /// Defaults to true, so the group command stays executable unless a caller clears the
        /// property. OnCanExecuteGroupCmd reads it.
        /// </summary>
        public static readonly DependencyProperty GroupOptionActivatedProperty = DependencyProperty.Register(
            "GroupOptionActivated", typeof(bool), typeof(SelectionHandle),
            new PropertyMetadata(true));

        public bool GroupOptionActivated
        {
            get { return (bool)GetValue(GroupOptionActivatedProperty); }
            set { SetValue(GroupOptionActivatedProperty, value); }
        }
        
        public delegate void StackEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Every flag except currentColor is optional. With none set, the list holds Group followed
        /// only by the fixed entries.
        /// </summary>
        public SelectionHandle(int currentColor, bool enableUnGroup = false, bool enableEdit = false, bool isLive = false, bool enableColorChange = true, bool enableMakeMindmap = false, bool enableMakeLandmark = false, bool enableMakeNormal = false )
        {
            InitializeComponent();
            DataContext = this;

            // Center button
            uxContextMenu.MenuItemTop = new GenericMenuItem(IconSet.Copy, CommonTx.SelectionContextMenu_Duplicate, "", CmdDuplicate);
            uxContextMenu.MenuItemHalfTop = new GenericMenuItem(IconSet.Copy, CommonTx.SelectionContextMenu_Copy, "", CmdCopy);
            uxContextMenu.MenuItemHalfBottom = new GenericMenuItem(IconSet.Cut, CommonTx.SelectionContextMenu_Cut, "", CmdCut);
            uxContextMenu.MenuItemBottom = new GenericMenuItem(IconSet.Delete, CommonTx.SelectionContextMenu_Delete, "", CmdRemove);

            // Top Right Button
            SkidMenuItem skidColor = new SkidMenuItem(IconSet.DrawingOptions, "palette", "", CmdColorChange);
            skidColor.SkidItemTemplate = (DataTemplate) FindResource("ColorSkidDataTemplate");
            string[] colors = (string[])FindResource("SkidDataColorStrings");
            skidColor.SkidItemsSource = colors;
            skidColor.InitialValue = currentColor.ToString();
            // A disabled palette still shows the current color, which is preselected from its
            // index in string form.
            skidColor.IsEnabled = enableColorChange;
            uxContextMenu.MenuItemRight = skidColor;

            // Expandable Button
            // GroupButton/UnGroupButton
            var groupSelection = new GenericMenuItem(IconSet.Group, CommonTx.SelectionContextMenu_Group, CommonTx.SelectionContextMenu_ToolTip_Group_Selection, CmdGroup);
            var ungroupSelection = new GenericMenuItem(IconSet.Ungroup, CommonTx.SelectionContextMenu_Ungroup, CommonTx.SelectionContextMenu_ToolTip_Remove_from_Group, CmdRemoveFromGroup);
            // The first entry is always exactly one of Group (CmdGroup) or Remove from group
            // (CmdRemoveFromGroup), picked by enableUnGroup.
            var expandableStackedMenuItems = new System.Collections.ObjectModel.ObservableCollection<GenericMenuItem>
            {
                enableUnGroup ? ungroupSelection : groupSelection
            };

            // The three note-kind entries have independent flags and can all appear together, in
            // this order.
            if (enableMakeMindmap)
            { 
                expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.MindMap, CommonTx.SelectionContextMenu_ToMindMap, CommonTx.SelectionContextMenu_ToolTip_Make_Mindmap_Node, CmdMakeMindmap));
            }

            if (enableMakeLandmark)
            {
                expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Flag, CommonTx.SelectionContextMenu_ToLandmark, CommonTx.SelectionContextMenu_ToolTip_Make_Landmark, CmdMakeLandmark));
            }
            if (enableMakeNormal)
            {
                expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.FlowNote, CommonTx.SelectionContextMenu_ToNormal, CommonTx.SelectionContextMenu_ToolTip_Change_To_Normal_Note, CmdMakeNormal));
            }

            GenericMenuItem editSelection = null;
            if (enableEdit)
            {
                // isLive matters only when editing is enabled. A live selection gets Stop live
                // update instead of Edit, and only the Edit item is kept in editSelection.
                if (isLive)
                {
                    expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.NoSync, CommonTx.SelectionContextMenu_Stop_Live_Update, CommonTx.SelectionContextMenu_ToolTip_Stop_Live_Update, CmdStopLiveUpdate));
                }
                else
                {
                    expandableStackedMenuItems.Add(editSelection = new GenericMenuItem(IconSet.Pen, CommonTx.SelectionContextMenu_Edit, CommonTx.SelectionContextMenu_ToolTip_Edit_Selection, CmdEdit));
                }                
            }

            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Export, CommonTx.SelectionContextMenu_Export, CommonTx.SelectionContextMenu_ToolTip_Export_Selection, CmdExport));

            if (Settings.Default.EnablePrinting)
            {
                expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Print,
                    CommonTx.SelectionContextMenu_Print, CommonTx.SelectionContextMenu_ToolTip_Print_Selection, CmdPrint));
            }

            // The background, link and text entries are always added at the end, after the
            // optional Print item.
            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Background, CommonTx.SelectionContextMenu_ToBackground, null, CmdToBackground));
            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Link, CommonTx.SelectionContextMenu_Edit_Link, null, CmdEditLink));
            expandableStackedMenuItems.Add(new GenericMenuItem(IconSet.Text, CommonTx.SelectionContextMenu_ToText,null,  CmdToText));

            var expandableMenu = new ExpandableStackMenuItem(IconSet.MoreVertical, "", "");
            expandableMenu.ItemsSource = expandableStackedMenuItems;
            
            // With edit on, the list centers on editSelection. Example with edit on, not live, and
            // only mind map also on: Group, Mind map, Edit and so on, which centers on index 2.
            // Without edit, the first entry is centered, so the index is always 0.
            if(enableEdit)
            {
                expandableMenu.CenteredItemIndex = expandableStackedMenuItems.IndexOf(editSelection);
            }
            else
            {
                expandableMenu.CenteredItemIndex = expandableStackedMenuItems.IndexOf(enableUnGroup ? ungroupSelection : groupSelection);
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
        /// Only collapses the menu. No event handlers are detached.
        /// </summary>
        public void Dispose()
        {
            uxContextMenu.SelectHandleState = ContextMenuBase.State.Collapsed;
        }

        private void OnContextMenuClosing(object sender, EventArgs e) { }
        private void OnContextMenuOpening(object sender, EventArgs e) { }

        private void OnSkidMenuStateOpened(object sender, RoutedEventArgs e)
        {
            // Opening the palette starts a history batch for the current user and closing it ends
            // that batch, so color changes made in between are grouped together. This relies on
            // each opened event being followed by a closed one.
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

        /// <summary>
        /// Always reports making a mind map as executable. Whether the entry is shown at all is
        /// decided by enableMakeMindmap.
        /// </summary>
        protected override bool OnCanExecuteMakeMindmapCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// Ties the group command to GroupOptionActivated, so setting the property to false
        /// disables Group.
        /// </summary>
        protected override bool OnCanExecuteGroupCmd(object arg)
        {
            return GroupOptionActivated;
        }
    }
}
