using System.Collections.Generic;
using System.Windows;

namespace InputFramework.MultiUserControls.Controls.Common
{
    /// <summary>
    /// A menu entry that unfolds a stack of further entries (ItemsSource); the entry at CenteredItemIndex sits next
    /// to the unfolding button, the others above and below it.
    /// </summary>
    public class ExpandableStackMenuItem : GenericMenuItem
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList<GenericMenuItem>), typeof(ExpandableStackMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CenteredItemIndexProperty =
            DependencyProperty.Register("CenteredItemIndex", typeof(int), typeof(ExpandableStackMenuItem), new PropertyMetadata(0));

        public ExpandableStackMenuItem(IconSet icon, string label, string toolTip)
            : base(icon, label, toolTip, null)
        {
        }

        public IList<GenericMenuItem> ItemsSource
        {
            get { return (IList<GenericMenuItem>)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public int CenteredItemIndex
        {
            get { return (int)this.GetValue(CenteredItemIndexProperty); }
            set { this.SetValue(CenteredItemIndexProperty, value); }
        }
    }
}
