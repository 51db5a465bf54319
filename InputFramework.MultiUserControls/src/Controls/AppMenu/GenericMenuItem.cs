using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Controls.AppMenu
{
    /// <summary>
    /// An entry of the app's menus: icon, label and the command it runs with its parameter. Name (and ToolTip)
    /// come from FrameworkContentElement; every property is a dependency property, so it can be bound. A hidden
    /// entry (IsVisible false) is not shown; an expanded one shows its sub-entries.
    /// </summary>
    public class GenericMenuItem : FrameworkContentElement
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(GenericMenuItem), new PropertyMetadata(IconSet.None));

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(GenericMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(GenericMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(GenericMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GenericMenuItem), new PropertyMetadata(true));

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GenericMenuItem), new PropertyMetadata(false));

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public string Label
        {
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return this.GetValue(CommandParameterProperty); }
            set { this.SetValue(CommandParameterProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)this.GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }
    }
}
