using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class CommandHelper
    {
        /// <summary>
        /// Runs the command if it can execute with the parameter; a routed command is asked and
        /// run on the target (the element with keyboard focus when there is no target).
        /// </summary>
        public static void ExecuteCommand(ICommand command, object parameter, IInputElement target = null)
        {
            if (command is RoutedCommand routedCommand)
            {
                if (routedCommand.CanExecute(parameter, target))
                {
                    routedCommand.Execute(parameter, target);
                }
            }
            else if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
