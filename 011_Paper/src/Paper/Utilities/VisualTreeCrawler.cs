/*
 * Searches the WPF visual tree by type: up through parents for the nearest match, or down through
 * children for the first match or for all matches. Each search uses only VisualTreeHelper, so
 * logical-only children are not visited.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Paper.Utilities
{
    public class VisualTreeCrawler
    {
        // Searches for an anchestor in a given type
        public static T FindAnchestor<T>(
            DependencyObject current)
            where T : DependencyObject
        {
            // The start object is tested first, so it is returned when it is already of type T;
            // null is returned after the root has been checked.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            while (current != null);
            return null;
        }

        // Find Visual Child type
        public static T FindChild<T>(
            DependencyObject current)
            where T : DependencyObject
        {
            // A depth-first search that tests a node before its children and returns the first
            // match in child order, possibly the start object itself.
            if (current is T)
            {
                return (T)current;
            }

            if (VisualTreeHelper.GetChildrenCount(current) > 0)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    T result = FindChild<T>(
                        VisualTreeHelper.GetChild(current, i));

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        // Find Visual Children type
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A lazy, depth-first enumeration that excludes depObj itself, yields each match
            // before its own descendants, and still searches below matches. A null start yields
            // nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
