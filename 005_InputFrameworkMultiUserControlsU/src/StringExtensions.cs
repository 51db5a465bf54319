/*
 * Adds string helpers, including a dynamic-programming search for the longest common substring.
 */
using System;
using System.Linq;
using System.Text;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether the text is null, empty or only white space (string.IsNullOrWhiteSpace).
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// http://en.wikipedia.org/wiki/Longest_common_substring_problem
        /// </summary>
        public static string LongestCommonSubstring(this string @this, string str2)
        {
            if (String.IsNullOrEmpty(@this) || String.IsNullOrEmpty(str2))
                return String.Empty;

            // sequenceMatrix[x, y] is the length of the common run ending at this[x] and str2[y],
            // so memory grows with the product of both lengths.
            var sequenceMatrix = new int[@this.Length, str2.Length];
            int greatestLength = 0;
            string longest = String.Empty;
            int sequenceIndex = 0;
            var lengths = new StringBuilder();
            for (var x = 0; x < @this.Length; x++)
            {
                for (var y = 0; y < str2.Length; y++)
                {
                    if (@this[x] != str2[y])
                    {
                        sequenceMatrix[x, y] = 0;
                        continue;
                    }

                    if (x == 0 || y == 0)
                    {
                        sequenceMatrix[x, y] = 1;
                    }
                    else
                    {
                        sequenceMatrix[x, y] = 1 + sequenceMatrix[x - 1, y - 1];
                    }

                    // Only a strictly longer run replaces the best, so among equally long
                    // substrings the first one found in this scan order is returned.
                    if (sequenceMatrix[x, y] <= greatestLength) continue;
                    greatestLength = sequenceMatrix[x, y];
                    var tempSequenceIndex = x - sequenceMatrix[x, y] + 1;
                    // A run with the same start as the current best can only have grown by the
                    // character at x, so one append suffices; otherwise the builder is refilled
                    // from the new start.
                    if (sequenceIndex == tempSequenceIndex)
                    {
                        lengths.Append(@this[x]);
                    }
                    else
                    {
                        sequenceIndex = tempSequenceIndex;
                        lengths.Length = 0;
                        lengths.Append(@this.Substring(sequenceIndex, x + 1 - sequenceIndex));
                    }
                }
            }
            // For abcde and xbcdy the best grows from b to bc to bcd, and bcd is returned.
            return lengths.ToString();
        }
    }
}
