/*
 * Reorders any list in place with one shared Random, locked so that concurrent calls never use
 * that Random at the same time.
 */
using System;
using System.Collections.Generic;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class ListExtensions
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Puts the list's elements in a random order, in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            lock (_random)
            {
                for (int i = list.Count - 1; i > 0; i--)
                {
                    // Next(i + 1) returns 0 to i inclusive, so an element can keep its place; for
                    // three elements, i is 2 and then 1.
                    int j = _random.Next(i + 1);
                    T swap = list[i];
                    list[i] = list[j];
                    list[j] = swap;
                }
            }
        }
    }
}
