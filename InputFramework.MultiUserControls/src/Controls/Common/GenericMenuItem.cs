using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls.Common
{
    /// <summary>
    /// An entry of the app's menus: icon, label and the command it runs with its parameter. Name (and ToolTip)
    /// come from FrameworkContentElement; every property is a dependency property, so it can be bound. A hidden
    /// entry (IsVisible false) is not shown; an expanded one shows its sub-entries.
    /// </summary>
    public class GenericMenuItem : FrameworkContentElement
    {
        public GenericMenuItem()
        {
        }

        public GenericMenuItem(IconSet icon, string label, string toolTip, ICommand command, object commandParameter = null)
        {
            this.Icon = icon;
            this.Label = label;
            this.ToolTip = toolTip;
            this.Command = command;
            this.CommandParameter = commandParameter;
        }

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

        /// <summary>
        /// Runs the command with the entry's parameter for the acting device (the current device when
        /// none is given), if it can run; returns whether it ran.
        /// </summary>
        public bool Invoke(object deviceOrEventArgs = null)
        {
            if (this.Command == null || !this.IsEnabled)
            {
                return false;
            }
            var parameter = new CommandParameterObject(deviceOrEventArgs ?? UserContext.CurrentDevice, this, this.CommandParameter);
            if (!this.Command.CanExecute(parameter))
            {
                return false;
            }
            this.Command.Execute(parameter);
            return true;
        }
    }
}
