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
        public static DependencyObject GetFirstParentOfType(this DependencyObject element, Type type)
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
        public static T GetFirstParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return GetFirstParentOfType(element, typeof(T)) as T;
        }

        /// <summary>
        /// The nearest ancestor of the element (not the element itself) of type T; null when
        /// there is none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject parent = element == null ? null : GetParent(element);
            return parent == null ? null : GetFirstParent<T>(parent);
        }

        /// <summary>
        /// The first element of type T below the element in the visual tree (depth first); null
        /// when there is none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject element)
            where T : DependencyObject
        {
            int count = element is Visual || element is Visual3D ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? child.FindVisualChild<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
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
