using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class VisualHelper
    {
        /// <summary>
        /// The element itself or its nearest ancestor that is of the type (a class or an interface
        /// it implements); null when there is none. The visual tree is followed, and the logical
        /// tree for content elements that are not visuals.
        /// </summary>
        public static DependencyObject GetFirstParentOfType(DependencyObject element, Type type)
        {
            DependencyObject current = element;
            while (current != null)
            {
                if (type.IsInstanceOfType(current))
                {
                    return current;
                }

                current = GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of type T; null when there is none.
        /// </summary>
        public static T GetFirstParent<T>(DependencyObject element)
            where T : DependencyObject
        {
            return GetFirstParentOfType(element, typeof(T)) as T;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
