/*
 * Gives view models one PropertyChanged event; a setter calls OnPropertyChanged with no argument
 * and the compiler fills in the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Qualadex.ViewModel
{
    /// <summary>
    /// PropertyChanged plumbing of the view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
