using System;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Shared by a group of DelegateCommands (created with it): CanExecuteChanged() makes each of
    /// them raise its CanExecuteChanged, so the controls bound to them ask again.
    /// </summary>
    public class DelegateCommandChangedNotifyer
    {
        internal event Action Notify;

        public void CanExecuteChanged()
        {
            Notify?.Invoke();
        }
    }
}
