using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Base class for BindableObject, any class which supports data binding through the PropertyChanged event interface
    /// should extend this class.
    /// 
    /// This extension provides simple means to notify when a field changes, but when escalating to more
    /// advanced scenarios, a new implementation with tailored options is recommended
    /// </summary>
    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Simple exposure of if InDesignMode, since its hidden otherwise and taking a dependency on base.Component
        /// just for this is costly
        /// </summary>
        protected bool IsInDesignMode
        {
            // Reads the registered default for FrameworkElement, so no element instance is needed
            // to ask the question.
            get
            {
                return (bool)DependencyPropertyDescriptor.FromProperty(
                    DesignerProperties.IsInDesignModeProperty,
                    typeof(System.Windows.FrameworkElement)).
                    Metadata.DefaultValue;
            }
        }



        /// <summary>
        /// Event raised when the property or value changes
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Useful in debugging binding issues to ensure any
        /// changes to the model matches the XAML
        /// </summary>
        /// <param name="propertyName">Field or Method being tested</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            var ret = this.GetType().GetProperties();

        }

        /// <summary>
        /// Raises the PropertyChanged event, currently this is the only form of notification
        /// this class supports
        /// </summary>
        /// <param name="propertyName">Field Name, if this is missing it should be set as the caller</param>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event field is null, and raising it would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only a member-access lambda such as () =&gt; Title works here; any other body throws
        /// InvalidCastException.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        /// <summary>
        /// Shortcut to the OnPropertyChanged style which is easier to understand
        /// in the simple case
        /// </summary>
        /// <typeparam name="X">Inferred Argument</typeparam>
        /// <param name="expression">Lambda to the Field () =&gt; now</param>
        protected virtual void OnPropertyChanged<X>(Expression<Func<X>> expression)
        {
            // Resolves the name once, then sends it through the string overload so overrides of
            // that overload still run.
            OnPropertyChanged(GetPropertyName(expression));
        }
    }
}
