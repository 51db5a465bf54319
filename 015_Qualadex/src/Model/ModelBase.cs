using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Qualadex.Model
{
    /// <summary>
    /// Base of the document model classes: raises PropertyChanged for its setters, so the view
    /// models and the history manager can follow every change. Holds no WPF presentation type.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
