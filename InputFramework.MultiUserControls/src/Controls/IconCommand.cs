/*
 * An icon that runs its Command when the left mouse button is released over it. The command gets
 * one parameter holding the current device, the icon and its item. The tooltip is recomputed from
 * GetToolTip each time the base class re-evaluates visibility.
 */
using System;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// An icon that runs Command for its item when touched or clicked (for the current device); its tooltip is GetToolTip of the item.
    /// </summary>
    public class IconCommand : IconBase
    {
        private Func<object, string> _getToolTip;

        public IconCommand()
        {
            this.Cursor = Cursors.Hand;
            // The event is marked handled only when the command actually ran, so a refused or
            // missing command lets the release keep bubbling.
            this.MouseLeftButtonUp += (_, e) => e.Handled = this.Run(UserContext.CurrentDevice);
        }

        public ICommand Command { get; set; }

        public Func<object, string> GetToolTip
        {
            get { return this._getToolTip; }
            set
            {
                this._getToolTip = value;
                this.Update();
            }
        }

        protected override void Update()
        {
            base.Update();
            // The tooltip refreshes on the same triggers as visibility: a new item, a change the
            // item reports, a new check, or a new GetToolTip. A null GetToolTip clears it.
            this.ToolTip = this.GetToolTip?.Invoke(this.Item);
        }

        private bool Run(object deviceOrEventArgs)
        {
            var parameter = new CommandParameterObject(deviceOrEventArgs, this, this.Item);
            // The parameter is built before CanExecute, so both CanExecute and Execute see the
            // same object.
            if (this.Command == null || !this.Command.CanExecute(parameter))
            {
                return false;
            }
            this.Command.Execute(parameter);
            return true;
        }
    }
}
