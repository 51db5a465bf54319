using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Extension helpers for matching a PropertyChanged notice against a property named by a
    /// lambda.
    /// </summary>
    public static class PropertyChangedEventArgsExtension
    {
        /// <summary>
        /// The lambda body must be a member access such as () =&gt; Name, which yields "Name"; any
        /// other body throws InvalidCastException.
        /// </summary>
        private static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        /// <summary>
        /// Returns whether or not catches the property involved in a PropertyChangedEventArgs instance.
        /// </summary>
        /// <typeparam name="T">Type of the property involved in the property change event.</typeparam>
        /// <param name="args">PropertyChangedEventArgs instance queried for the property.</param>
        /// <param name="expression">Expression of the form () => propertyName that returns the type expected while passed by type-inference.</param>
        /// <returns>True if args references expression's propertyName, false if args references another property.</returns>
        public static bool IsProperty<T>(this PropertyChangedEventArgs args, Expression<Func<T>> expression)
        {
            // Ordinal, case-sensitive match, so a null or empty PropertyName (all properties
            // changed) returns false.
            return args.PropertyName == GetPropertyName(expression);
        }
    }
}
