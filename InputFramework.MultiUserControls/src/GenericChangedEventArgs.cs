using System;

namespace InputFramework.MultiUserControls
{
    /// <summary>
    /// Carries the value a property or state had before a change and the value it has now.
    /// </summary>
    public class GenericChangedEventArgs<T> : EventArgs
    {
        public GenericChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
