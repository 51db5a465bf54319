/*
 * Holds one bindable command for the menu bar. The command is assigned from outside after
 * construction, and each assignment notifies bound views.
 */
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities;

namespace Pinboard
{
    public class MenuBarViewModel : BindableObject
    {
        private ICommand _commandUseFolderLocation;
        public MenuBarViewModel() : base()
        {}

        #region Menu Commands

        public ICommand CommandUseFolderLocation
        {
            get { return _commandUseFolderLocation; }
            set
            {
                _commandUseFolderLocation = value;
                // The string must match the property name exactly, or bindings will not refresh.
                OnPropertyChanged("CommandUseFolderLocation");
            }
        }

        #endregion
    }
}
