using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Controls.Common
{
    /// <summary>
    /// A menu entry that opens a skid: a strip of values (SkidItemsSource, each shown by SkidItemTemplate) of which
    /// InitialValue is the one chosen. Choosing a value runs the command with the value as parameter object;
    /// CloseOnSelection closes the skid after the choice.
    /// </summary>
    public class SkidMenuItem : GenericMenuItem
    {
        public static readonly DependencyProperty SkidItemsSourceProperty =
            DependencyProperty.Register("SkidItemsSource", typeof(IEnumerable), typeof(SkidMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty SkidItemTemplateProperty =
            DependencyProperty.Register("SkidItemTemplate", typeof(DataTemplate), typeof(SkidMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty InitialValueProperty =
            DependencyProperty.Register("InitialValue", typeof(object), typeof(SkidMenuItem),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SkidMenuItem(IconSet icon, string label, string toolTip, ICommand command, object commandParameter = null, bool closeOnSelection = true)
            : base(icon, label, toolTip, command, commandParameter)
        {
            this.CloseOnSelection = closeOnSelection;
        }

        public bool CloseOnSelection { get; }

        public IEnumerable SkidItemsSource
        {
            get { return (IEnumerable)this.GetValue(SkidItemsSourceProperty); }
            set { this.SetValue(SkidItemsSourceProperty, value); }
        }

        public DataTemplate SkidItemTemplate
        {
            get { return (DataTemplate)this.GetValue(SkidItemTemplateProperty); }
            set { this.SetValue(SkidItemTemplateProperty, value); }
        }

        public object InitialValue
        {
            get { return this.GetValue(InitialValueProperty); }
            set { this.SetValue(InitialValueProperty, value); }
        }
    }
}
