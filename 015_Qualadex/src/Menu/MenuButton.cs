/*
 * A content control that turns touch input into an ICommand call and a bubbling Click routed
 * event. ExecuteMode picks which touch transition fires it: down, up, enter or leave. Each private
 * handler first calls Execute when its mode matches, then calls the matching virtual hook for
 * subclasses, then updates the _touchDown and _commandFired flags that Execute and the up handler
 * read. Active and Over are brush properties with lime defaults, and the default style is looked
 * up by this type's key.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Qualadex.Menu
{
    public class MenuButton : ContentControl, ICommandSource
    {
        /// <summary>
        /// Brush property defaulting to Brushes.Lime; this class never reads it itself.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(Brush), typeof(MenuButton), new UIPropertyMetadata(Brushes.Lime));
        public Brush Active
        {
            get { return (Brush)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        public static readonly DependencyProperty OverProperty = DependencyProperty.Register("Over", typeof(Brush), typeof(MenuButton), new UIPropertyMetadata(Brushes.LimeGreen));
        public Brush Over
        {
            get { return (Brush)GetValue(OverProperty); }
            set { SetValue(OverProperty, value); }
        }

        /// <summary>
        /// Records that a touch went down on this button and has not since lifted or left; the up
        /// handler fires only while it is set.
        /// </summary>
        private bool _touchDown;
        /// <summary>
        /// When true, Execute skips the command but still raises Click; the up handler clears it.
        /// </summary>
        private bool _commandFired;
        /// <summary>
        /// Empty hooks for subclasses, each called after any Execute in the matching private
        /// handler, so an override sees the command already run.
        /// </summary>
        public virtual void OnTouchDown(object sender, TouchEventArgs e) { }
        public virtual void OnTouchUp(object sender, TouchEventArgs e) { }
        public virtual void OnTouchLeave(object sender, TouchEventArgs e) { }
        public virtual void OnTouchEnter(object sender, TouchEventArgs e) { }

        public delegate void RoutedClickEventHandler(object sender, RoutedClickEventArgs args);
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedClickEventHandler), typeof(MenuButton));
        public event RoutedClickEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        static MenuButton()
        {
            // Points the default style key at MenuButton so the theme style for this type is
            // applied instead of the one for ContentControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
        }

        /// <summary>
        /// Defaults to ExecuteOnUp, so a plain tap fires on release.
        /// </summary>
        public static readonly DependencyProperty ExecuteModeProperty = DependencyProperty.Register("ExecuteMode", typeof(ExecuteMode), typeof(MenuButton), new UIPropertyMetadata(ExecuteMode.ExecuteOnUp));
        public ExecuteMode ExecuteMode
        {
            get { return (ExecuteMode)GetValue(ExecuteModeProperty); }
            set { SetValue(ExecuteModeProperty, value); }
        }

        #region private void OnTouchDownHandler(object sender, System.Windows.Input.TouchEventArgs e)
        private void OnTouchDownHandler(object sender, TouchEventArgs e)
        {
            if (this.ExecuteMode == ExecuteMode.ExecuteOnDown)
            {
                Execute(e);
            }
            this.OnTouchDown(sender, e);
            // Set after Execute and the hook have run, so it is the down that starts a press that
            // arms a later up.
            _touchDown = true;
        }
        #endregion

        #region private void OnTouchUpHandler(object sender, System.Windows.Input.TouchEventArgs e)
        private void OnTouchUpHandler(object sender, TouchEventArgs e)
        {
            // Requires a matching down first: a touch that went down elsewhere and lifts here does
            // not fire, and neither does one that left after going down.
            if (this._touchDown && this.ExecuteMode == ExecuteMode.ExecuteOnUp)
            {
                Execute(e);
            }
            this.OnTouchUp(sender, e);
            // Both flags reset on every up, so the next press starts clean.
            _touchDown = false;
            _commandFired = false;
        }
        #endregion

        #region private void OnTouchEnterHandler(object sender, System.Windows.Input.TouchEventArgs e)
        private void OnTouchEnterHandler(object sender, TouchEventArgs e)
        {
            if (this.ExecuteMode == ExecuteMode.ExecuteOnEnter)
            {
                Execute(e);
            }
            this.OnTouchEnter(sender, e);
        }
        #endregion

        #region private void OnTouchLeaveHandler(object sender, System.Windows.Input.TouchEventArgs e)
        private void OnTouchLeaveHandler(object sender, TouchEventArgs e)
        {
            // Leaving cancels the press, so lifting after sliding off the button does not fire in
            // ExecuteOnUp mode.
            if (_touchDown)
            {
                _touchDown = false;
            }

            if (this.ExecuteMode == ExecuteMode.ExecuteOnLeave)
            {
                this.Execute(e);
            }

            this.OnTouchLeave(sender, e);
        }
        #endregion

        #region public void Execute(TouchEventArgs args)
        /// <summary>
        /// Public so callers can fire the button directly. The command runs only when Command is
        /// set and _commandFired is false, but Click is raised either way, so Click handlers see
        /// every activation even with no command bound.
        /// </summary>
        public void Execute(TouchEventArgs args)
        {
            if (this.Command != null && !_commandFired)
            {
                if (this.CommandParameter != null)
                {
                    // With a CommandParameter, the wrapper carries the touch args, CommandTarget
                    // cast to UIElement (null if it is some other IInputElement) and the
                    // parameter; without one, both extra slots are null even when CommandTarget is
                    // set.
                    CommandHelper.ExecuteCommand(this.Command, new CommandParameterObject(args, CommandTarget as UIElement, CommandParameter), CommandTarget);
                }
                else
                {
                    CommandHelper.ExecuteCommand(this.Command, new CommandParameterObject(args, null, null), CommandTarget);
                }
            }
            // raise a routed click event
            if (ClickEvent != null)
            {
                base.RaiseEvent(new RoutedClickEventArgs(ClickEvent, this, args));
            }
        }
        #endregion

        /// <summary>
        /// No default value, so Command is null until bound, and Execute then only raises Click.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuButton));

        /// <summary>
        /// Gets/sets the command to execute when the button is activated
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuButton));
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(MenuButton));

        /// <summary>
        /// Target element for firing the command
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }
    }
}
