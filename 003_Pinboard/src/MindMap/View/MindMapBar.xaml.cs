/*
 * Shows a collapse toggle for one side of a mind-map node and keeps it in step with that node's
 * children. Setting Item moves event subscriptions from the old node to the new one: the node
 * itself, its ChildNodes collection and each child that is a ViewerContainer. Collection changes
 * and Position, ParentNode or IsNodeVisible changes run UpdateVisibility, which hides the bar when
 * its side has no children and otherwise sets the toggle and the width. Clicking the toggle writes
 * the side's collapsed flag inside a history batch for the current user.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Pinboard.Undo;
using InputFramework.WPFDevices;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using InputFramework.MultiUserControls.Controls;
using Pinboard.View;

namespace Pinboard.MindMap.View
{
	/// <summary>
	/// Interaktionslogik für MindMapBar.xaml
	/// </summary>
	public partial class MindMapBar
    {
		/// <summary>
		/// Item is still null here, so this call hides the bar until a node is set.
		/// </summary>
		public MindMapBar()
		{
			this.InitializeComponent();
			this.UpdateVisibility();
		}

        #region DependencyProperty Item

        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item",
            typeof(IMindMapNode),
            typeof(MindMapBar),
            new UIPropertyMetadata(null, OnItemPropertyChanged));

        public IMindMapNode Item
        {
            get
            {
                return (IMindMapNode)this.GetValue(ItemProperty);
            }
            set
            {
                this.SetValue(ItemProperty, value);
            }
        }

        /// <summary>
        /// Unsubscribing from the old node first keeps a replaced node from still refreshing this
        /// bar; WireEvents reads the new node from Item.
        /// </summary>
        private static void OnItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MindMapBar)d;

            control.UnwireEvents(e.OldValue as IMindMapNode);
            control.WireEvents();

            control.UpdateVisibility();
        }

        #endregion

        #region DependencyProperty Side

        public static readonly DependencyProperty SideProperty = DependencyProperty.Register(
            "Side",
            typeof(MindMapBarSide),
            typeof(MindMapBar),
            new UIPropertyMetadata(MindMapBarSide.Right));

        public MindMapBarSide Side
        {
            get
            {
                return (MindMapBarSide)this.GetValue(SideProperty);
            }
            set
            {
                this.SetValue(SideProperty, value);
            }
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.UpdateVisibility();
        }

        /// <summary>
        /// The flag is written between BeginBatch and EndBatch for the current user so the history
        /// manager can group what it records. Side decides which flag is set; a sender that is not
        /// an IconCheckBox writes nothing, and an unset IsChecked counts as false.
        /// </summary>
        private void OnCollapseChildButtonChanged(object sender, RoutedEventArgs e)
        {
            var collapseChildButton = sender as IconCheckBox;
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            if (this.Side == MindMapBarSide.Left && collapseChildButton != null)
            {
                this.Item.LeftChildNodesCollapsed = collapseChildButton.IsChecked ?? false;
            }
            else if(collapseChildButton != null)
            {
                this.Item.RightChildNodesCollapsed = collapseChildButton.IsChecked ?? false;
            }

            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            
            this.UpdateVisibility();
        }


        /// <summary>
        /// Added ViewerContainer children start reporting property changes and removed ones stop;
        /// the bar is re-evaluated since its side may have gained its first or lost its last child.
        /// </summary>
        private void OnItemChildsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var vc = item as ViewerContainer;

                    if (vc != null)
                    {
                        vc.PropertyChanged += this.OnContainerPropertyChanged;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var vc = item as ViewerContainer;

                    if (vc != null)
                    {
                        vc.PropertyChanged -= this.OnContainerPropertyChanged;
                    }
                }
            }

            this.UpdateVisibility();
        }

        /// <summary>
        /// Position matters because a child's side comes from IsLeftOf/IsRightOf, while ParentNode
        /// and IsNodeVisible change which children count and whether the side looks collapsed.
        /// Afterwards the MinWidth binding re-reads its source.
        /// </summary>
        private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                this.UpdateVisibility();
                BindingOperations.GetBindingExpressionBase(this, MinWidthProperty).UpdateTarget();
            }

            else if (e.PropertyName == "ParentNode" || e.PropertyName == "IsNodeVisible")
            {
                this.UpdateVisibility();
                BindingOperations.GetBindingExpressionBase(this, MinWidthProperty).UpdateTarget();
            }

        }

        /// <summary>
        /// Children that are not ViewerContainer are not watched for property changes.
        /// </summary>
        private void WireEvents()
        {
            var vc = this.Item as ViewerContainer;
            if (vc != null)
            {
                vc.PropertyChanged += this.OnContainerPropertyChanged;
            }
            if (this.Item != null && this.Item.ChildNodes != null)
            {
                this.Item.ChildNodes.CollectionChanged += this.OnItemChildsCollectionChanged;
                foreach (var child in this.Item.ChildNodes.OfType<ViewerContainer>())
                {
                    child.PropertyChanged += this.OnContainerPropertyChanged;
                }
            }
        }

        private void UnwireEvents(IMindMapNode old)
        {
            var vc = old as ViewerContainer;
            if (vc != null)
            {
                vc.PropertyChanged -= this.OnContainerPropertyChanged;
            }
            if (old != null && old.ChildNodes != null)
            {
                old.ChildNodes.CollectionChanged -= this.OnItemChildsCollectionChanged;
                foreach (var child in old.ChildNodes.OfType<ViewerContainer>())
                {
                    child.PropertyChanged -= this.OnContainerPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The bar is hidden when Item is null or this side has no children. Otherwise it is shown;
        /// if any child on this side has IsNodeVisible false the toggle is checked and the large
        /// width used, else unchecked with the small width. A missing or non-double resource gives
        /// 12.
        /// </summary>
        private void UpdateVisibility()
        {
            if (this.Item == null)
            {
                this.uxRoot.Visibility = Visibility.Hidden;
                return;
            }

			var left = this.GetLeftChildren();
			var right = this.GetRightChildren();

            if ((this.Side == MindMapBarSide.Left && left.Any()) || (this.Side == MindMapBarSide.Right && right.Any()))
            {
                this.uxRoot.Visibility = Visibility.Visible;

                if (this.Side == MindMapBarSide.Left && left.Any(child => !child.IsNodeVisible))
                {
                    this.uxCollapseChildButton.IsChecked = true;
                    this.Width = this.TryFindResource("MindMapBorderLargeSize") as double? ?? 12;
                }
                else if (this.Side == MindMapBarSide.Right && right.Any(child => !child.IsNodeVisible))
                {
                    this.uxCollapseChildButton.IsChecked = true;
                    this.Width = this.TryFindResource("MindMapBorderLargeSize") as double? ?? 12;
                }
                else
                {
                    this.uxCollapseChildButton.IsChecked = false;
                    this.Width = this.TryFindResource("MindMapBorderSmallSize") as double? ?? 12;
                }
            }
            else
            {
                this.uxRoot.Visibility = Visibility.Hidden;
                this.Width = this.TryFindResource("MindMapBorderSmallSize") as double? ?? 12;
            }
        }

        /// <summary>
        /// The filter is lazy, so each Any() in UpdateVisibility evaluates IsLeftOf against current
        /// positions again.
        /// </summary>
        private IEnumerable<IMindMapNode> GetLeftChildren()
        {
			return this.Item.ChildNodes.Where(child => child.IsLeftOf(this.Item));
        }

        private IEnumerable<IMindMapNode> GetRightChildren()
        {
			return this.Item.ChildNodes.Where(child => child.IsRightOf(this.Item));
        }
	}
}
