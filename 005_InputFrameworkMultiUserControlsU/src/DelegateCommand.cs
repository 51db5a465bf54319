using System;
using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Command whose work is done by the handlers attached to ExecuteTargets, guarded by those
    /// attached to CanExecuteTargets. A bound parameter that is not already a
    /// CommandParameterObject reaches the targets wrapped in one.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public DelegateCommand()
        {
        }

        public DelegateCommand(Action<CommandParameterObject> execute, Func<CommandParameterObject, bool> canExecute = null)
        {
            ExecuteTargets += execute;
            CanExecuteTargets += canExecute;
        }

        public DelegateCommand(DelegateCommandChangedNotifyer notifyer)
        {
            notifyer.Notify += RaiseCanExecuteChanged;
        }

        /// <summary>
        /// A command with its work and guard that asks again whenever the notifyer says so.
        /// </summary>
        public DelegateCommand(Action<CommandParameterObject> execute, Func<CommandParameterObject, bool> canExecute, DelegateCommandChangedNotifyer notifyer)
            : this(execute, canExecute)
        {
            notifyer.Notify += RaiseCanExecuteChanged;
        }

        public event Action<CommandParameterObject> ExecuteTargets;

        public event Func<CommandParameterObject, bool> CanExecuteTargets;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteTargets?.Invoke(Wrap(parameter)) ?? true;
        }

        public void Execute(object parameter)
        {
            ExecuteTargets?.Invoke(Wrap(parameter));
        }

        public bool CanExecute(object parameter, IInputElement target)
        {
            return CanExecute(parameter);
        }

        public void Execute(object parameter, IInputElement target)
        {
            Execute(parameter);
        }

        private static CommandParameterObject Wrap(object parameter)
        {
            return parameter as CommandParameterObject ?? new CommandParameterObject(null, parameter);
        }
    }
}
