// Stand-in for PixelLab.Common's collection extensions (ForEach, AddRange), written from their callers.
using System;
using System.Collections.Generic;

namespace PixelLab.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action for each element, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds the items to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
