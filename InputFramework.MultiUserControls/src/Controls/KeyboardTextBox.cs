/*
 * Puts a text box and a confirm button in a DockPanel and keeps the box's text and the two-way
 * bindable CurrentInput in step, each side writing to the other only when the text differs. Focus
 * or a touch-down on the box goes through Expand, which sets IsKeyboardExpanded and raises
 * Expanded only when the flag was false; CollapseKeyboard clears the flag, so the next focus or
 * touch raises Expanded again. Enter and the button both go through Confirm, which runs Command
 * with a CommandParameterObject and then raises Confirmed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A one-line input for touch screens: touching or focusing the box expands it (the system's touch keyboard
    /// comes up with the focus) and raises Expanded; Enter or the confirm button raises Confirmed. CurrentInput
    /// is the text typed so far; confirming also runs Command with it as parameter object. CollapseKeyboard takes the focus away, which puts the touch keyboard away.
    /// </summary>
    public class KeyboardTextBox : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so each keystroke reaches a bound source; the null default is
        /// shown as empty text by the change callback.
        /// </summary>
        public static readonly DependencyProperty CurrentInputProperty =
            DependencyProperty.Register("CurrentInput", typeof(string), typeof(KeyboardTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentInputChanged));

        /// <summary>
        /// Written only through the private setter: Expand sets it, CollapseKeyboard clears it.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardExpandedProperty =
            DependencyProperty.Register("IsKeyboardExpanded", typeof(bool), typeof(KeyboardTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyboardTextBox), new PropertyMetadata(null));

        public static readonly RoutedEvent ConfirmedEvent =
            EventManager.RegisterRoutedEvent("Confirmed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(KeyboardTextBox));

        public static readonly RoutedEvent ExpandedEvent =
            EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(KeyboardTextBox));

        private readonly System.Windows.Controls.TextBox _textBox = new System.Windows.Controls.TextBox();
        private readonly Button _confirmButton = new Button();

        public KeyboardTextBox()
        {
            this._confirmButton.Content = new Icons { Icon = IconSet.ArrowRight };
            this._confirmButton.Click += (_, __) => this.Confirm();
            // The button is docked right and added first, so the text box, as the last child,
            // takes the remaining width.
            DockPanel.SetDock(this._confirmButton, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(this._confirmButton);
            panel.Children.Add(this._textBox);
            this.Content = panel;

            // The change callback then finds the box already holding this text and leaves it
            // alone, so this does not loop back into TextChanged.
            this._textBox.TextChanged += (_, __) => this.CurrentInput = this._textBox.Text;
            // Both focus and a touch-down call Expand, whose guard means a touch followed by focus
            // raises Expanded once.
            this._textBox.GotKeyboardFocus += (_, __) => this.Expand();
            this._textBox.PreviewTouchDown += (_, __) => this.Expand();
            this._textBox.KeyDown += this.OnTextBoxKeyDown;
        }

        public event RoutedEventHandler Confirmed
        {
            add { this.AddHandler(ConfirmedEvent, value); }
            remove { this.RemoveHandler(ConfirmedEvent, value); }
        }

        public event RoutedEventHandler Expanded
        {
            add { this.AddHandler(ExpandedEvent, value); }
            remove { this.RemoveHandler(ExpandedEvent, value); }
        }

        public string CurrentInput
        {
            get { return (string)this.GetValue(CurrentInputProperty); }
            set { this.SetValue(CurrentInputProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public bool IsKeyboardExpanded
        {
            get { return (bool)this.GetValue(IsKeyboardExpandedProperty); }
            private set { this.SetValue(IsKeyboardExpandedProperty, value); }
        }

        /// <summary>
        /// Closes the input: clearFocus also takes the keyboard focus from the box, so the touch keyboard goes.
        /// </summary>
        public void CollapseKeyboard(bool clearFocus)
        {
            this.IsKeyboardExpanded = false;
            // Focus is cleared only when the box holds it, so focus held elsewhere in the window
            // is not dropped.
            if (clearFocus && this._textBox.IsKeyboardFocusWithin)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Puts the keyboard focus into the box; selectAll selects the text typed so far, caretToEnd puts the
        /// caret after it.
        /// </summary>
        public void FocusTextBox(bool selectAll, bool caretToEnd)
        {
            this._textBox.Focus();
            Keyboard.Focus(this._textBox);
            // selectAll wins over caretToEnd; with neither set, the caret stays where focusing
            // left it.
            if (selectAll)
            {
                this._textBox.SelectAll();
            }
            else if (caretToEnd)
            {
                this._textBox.CaretIndex = this._textBox.Text.Length;
            }
        }

        private static void OnCurrentInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (KeyboardTextBox)d;
            // A null value is shown as empty text; setting the same text again is skipped so
            // TextChanged does not fire needlessly.
            string text = (string)e.NewValue ?? string.Empty;
            if (box._textBox.Text != text)
            {
                box._textBox.Text = text;
            }
        }

        private void Expand()
        {
            if (!this.IsKeyboardExpanded)
            {
                this.IsKeyboardExpanded = true;
                this.RaiseEvent(new RoutedEventArgs(ExpandedEvent, this));
            }
        }

        private void Confirm()
        {
            // One parameter object goes to both CanExecute and Execute; its input is null if
            // nothing was ever typed or set.
            var parameter = new CommandParameterObject(UserContext.CurrentDevice, this, this.CurrentInput);
            if (this.Command != null && this.Command.CanExecute(parameter))
            {
                this.Command.Execute(parameter);
            }
            // Confirmed is raised even when Command is null or refuses to run.
            this.RaiseEvent(new RoutedEventArgs(ConfirmedEvent, this));
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled so the Enter key goes no further up the tree.
                e.Handled = true;
                this.Confirm();
            }
        }
    }
}
