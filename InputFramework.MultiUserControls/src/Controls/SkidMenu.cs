/*
 * Places a main button showing an icon and the chosen value beside an ItemsControl strip that
 * stays collapsed until Open. SkidItemsSource feeds the strip directly, and SkidItemTemplate draws
 * both the chosen value and every value in the strip, each wrapped in a generated button. Clicks
 * from those buttons bubble to one handler on the strip, which takes the clicked element's
 * DataContext as the value, stores it in InitialValue, runs Command and, if CloseOnSelection is
 * set, closes the strip. Open and Close return early when nothing changes, so SkidOpened and
 * SkidClosed fire only on a real change.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A skid: a button that shows the chosen value (InitialValue) and, while open, a strip of all values
    /// (SkidItemsSource, each shown by SkidItemTemplate). Touching a value chooses it and runs Command with the
    /// value as parameter object; touching the button opens or closes the strip. Opening and closing raise the
    /// bubbling SkidOpened and SkidClosed events.
    /// </summary>
    public class SkidMenu : UserControl
    {
        public static readonly RoutedEvent SkidOpenedEvent =
            EventManager.RegisterRoutedEvent("SkidOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SkidMenu));

        public static readonly RoutedEvent SkidClosedEvent =
            EventManager.RegisterRoutedEvent("SkidClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SkidMenu));

        public static readonly DependencyProperty SkidItemsSourceProperty =
            DependencyProperty.Register("SkidItemsSource", typeof(IEnumerable), typeof(SkidMenu), new PropertyMetadata(null, OnSkidItemsSourceChanged));

        public static readonly DependencyProperty SkidItemTemplateProperty =
            DependencyProperty.Register("SkidItemTemplate", typeof(DataTemplate), typeof(SkidMenu), new PropertyMetadata(null, OnSkidItemTemplateChanged));

        /// <summary>
        /// Two-way by default: choosing in the strip writes here, which updates a bound source, and
        /// the callback puts the value into the main button.
        /// </summary>
        public static readonly DependencyProperty InitialValueProperty =
            DependencyProperty.Register("InitialValue", typeof(object), typeof(SkidMenu),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnInitialValueChanged));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SkidMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(SkidMenu), new PropertyMetadata(IconSet.None, OnIconChanged));

        /// <summary>
        /// With the default false the strip stays open after a value is chosen.
        /// </summary>
        public static readonly DependencyProperty CloseOnSelectionProperty =
            DependencyProperty.Register("CloseOnSelection", typeof(bool), typeof(SkidMenu), new PropertyMetadata(false));

        private readonly Button _mainButton = new Button { Padding = new Thickness(4) };
        private readonly ContentControl _chosen = new ContentControl();
        private readonly Icons _icon = new Icons { FontSize = 20 };
        private readonly ItemsControl _strip = new ItemsControl { Visibility = Visibility.Collapsed };

        public SkidMenu()
        {
            var mainContent = new StackPanel { Orientation = Orientation.Horizontal };
            mainContent.Children.Add(this._icon);
            mainContent.Children.Add(this._chosen);
            this._mainButton.Content = mainContent;
            // The click only toggles; Open and Close raise the matching events.
            this._mainButton.Click += (_, __) =>
            {
                if (this.IsOpen)
                {
                    this.Close();
                }
                else
                {
                    this.Open();
                }
            };

            // The items panel is a horizontal StackPanel, so the values lie in one row beside the
            // main button.
            var stripPanel = new FrameworkElementFactory(typeof(StackPanel));
            stripPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            this._strip.ItemsPanel = new ItemsPanelTemplate(stripPanel);
            // A single handler takes every button Click that bubbles out of the strip, so
            // generated value buttons need no handlers of their own.
            this._strip.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.OnValueClick));

            var root = new StackPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(this._mainButton);
            root.Children.Add(this._strip);
            this.Content = root;
            // Called here so the strip has a button template before SkidItemTemplate is set; until
            // then the buttons show the values without a template.
            this.UpdateStripTemplate();
        }

        public event RoutedEventHandler SkidOpened
        {
            add { this.AddHandler(SkidOpenedEvent, value); }
            remove { this.RemoveHandler(SkidOpenedEvent, value); }
        }

        public event RoutedEventHandler SkidClosed
        {
            add { this.AddHandler(SkidClosedEvent, value); }
            remove { this.RemoveHandler(SkidClosedEvent, value); }
        }

        public bool IsOpen { get; private set; }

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

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public bool CloseOnSelection
        {
            get { return (bool)this.GetValue(CloseOnSelectionProperty); }
            set { this.SetValue(CloseOnSelectionProperty, value); }
        }

        public void Open()
        {
            if (this.IsOpen)
            {
                return;
            }
            this.IsOpen = true;
            this._strip.Visibility = Visibility.Visible;
            // Raised after the flag and visibility change, so handlers see IsOpen as true.
            this.RaiseEvent(new RoutedEventArgs(SkidOpenedEvent, this));
        }

        public void Close()
        {
            if (!this.IsOpen)
            {
                return;
            }
            this.IsOpen = false;
            this._strip.Visibility = Visibility.Collapsed;
            // Raised after closing, so handlers see IsOpen as false.
            this.RaiseEvent(new RoutedEventArgs(SkidClosedEvent, this));
        }

        private static void OnSkidItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SkidMenu)d)._strip.ItemsSource = (IEnumerable)e.NewValue;
        }

        private static void OnSkidItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (SkidMenu)d;
            menu.UpdateStripTemplate();
            // The chosen value uses the same template as the strip, so both show a value alike.
            menu._chosen.ContentTemplate = (DataTemplate)e.NewValue;
        }

        private static void OnInitialValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SkidMenu)d)._chosen.Content = e.NewValue;
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SkidMenu)d)._icon.Icon = (IconSet)e.NewValue;
        }

        /// <summary>
        /// Each value is a button that shows the value through the skid's template.
        /// </summary>
        private void UpdateStripTemplate()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            // A Binding with no path makes each button's content the item itself.
            button.SetValue(ContentControl.ContentProperty, new Binding());
            // The template is read once here and copied into the factory, which is why a change of
            // SkidItemTemplate has to rebuild this item template.
            button.SetValue(ContentControl.ContentTemplateProperty, this.SkidItemTemplate);
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            // Assigning a new ItemTemplate makes the strip regenerate its item buttons.
            this._strip.ItemTemplate = new DataTemplate { VisualTree = button };
        }

        private void OnValueClick(object sender, RoutedEventArgs e)
        {
            // Sources that are not framework elements carry no DataContext to read, so they are
            // ignored.
            if (!(e.OriginalSource is FrameworkElement source) || ReferenceEquals(source, this._mainButton))
            {
                return;
            }
            // Marked handled so the click goes no further up the tree.
            e.Handled = true;
            // A generated button's DataContext is the item it was built for, so this is the chosen
            // value.
            object value = source.DataContext;
            // Set before the command runs, so the command and any binding see the new choice.
            this.InitialValue = value;
            var parameter = new CommandParameterObject(UserContext.CurrentDevice, this, value);
            // A null or refusing command still leaves the value chosen and the close below still
            // applies.
            if (this.Command != null && this.Command.CanExecute(parameter))
            {
                this.Command.Execute(parameter);
            }
            if (this.CloseOnSelection)
            {
                this.Close();
            }
        }
    }
}
