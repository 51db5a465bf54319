using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using InputFramework.MultiUserControls.Utilities;
using RemoteCollaboration.CollaborationSchema;

namespace Pinboard.DataModel
{
    /// <summary>
    /// Base of the board's models: property changes are announced with the old and the new value
    /// (BasePropertyChangedEventArgs), which the undo history records; a model that is shared in a
    /// live session gives its collaboration definition (ToDefinition).
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class DataModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The definition the collaboration server keeps for this model. Only the models of a board
        /// (items, connections, pages) have one.
        /// </summary>
        public virtual ModelDefinition ToDefinition()
        {
            throw new NotSupportedException(GetType().Name + " is not shared in a live session.");
        }

        /// <summary>
        /// Sets the field and announces the change with both values; false when the value is the same.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            T oldValue = field;
            field = value;
            OnPropertyChanged(propertyName, oldValue, value);
            return true;
        }

        protected void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            PropertyChanged?.Invoke(this, new BasePropertyChangedEventArgs(propertyName, oldValue, newValue));
        }

        /// <summary>
        /// Announces a change without values (a derived value, or a change inside a collection).
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
