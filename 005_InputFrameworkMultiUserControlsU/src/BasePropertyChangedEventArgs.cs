using System.ComponentModel;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// A property change notice that also carries the value before and after the change.
    /// </summary>
    public class BasePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public BasePropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
