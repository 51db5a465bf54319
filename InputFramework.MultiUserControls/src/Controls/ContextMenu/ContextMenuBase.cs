using System;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls.ContextMenu
{
    /// <summary>
    /// A context menu around a handle: collapsed it shows only the handle, unfolded also its entries. Touching the
    /// handle switches the state; SelectHandleState sets it. Unfolding and Collapsing tell of each switch.
    /// </summary>
    public abstract class ContextMenuBase : UserControl
    {
        public static readonly DependencyProperty SelectHandleStateProperty =
            DependencyProperty.Register("SelectHandleState", typeof(State), typeof(ContextMenuBase),
                new PropertyMetadata(State.Collapsed, OnSelectHandleStateChanged));

        public enum State
        {
            Collapsed,
            Unfolded
        }

        public event EventHandler Unfolding;

        public event EventHandler Collapsing;

        public State SelectHandleState
        {
            get { return (State)this.GetValue(SelectHandleStateProperty); }
            set { this.SetValue(SelectHandleStateProperty, value); }
        }

        /// <summary>
        /// Shows or hides the entries for the state.
        /// </summary>
        protected abstract void OnStateChanged(State state);

        protected void ToggleState()
        {
            this.SelectHandleState = this.SelectHandleState == State.Unfolded ? State.Collapsed : State.Unfolded;
        }

        private static void OnSelectHandleStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ContextMenuBase)d;
            var state = (State)e.NewValue;
            if (state == State.Unfolded)
            {
                menu.Unfolding?.Invoke(menu, EventArgs.Empty);
            }
            else
            {
                menu.Collapsing?.Invoke(menu, EventArgs.Empty);
            }
            menu.OnStateChanged(state);
        }
    }
}
