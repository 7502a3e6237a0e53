/*
 * Measures edit distance with adjacent transpositions over a full matrix and normalizes it to a
 * 0–1 ratio.
 */
using System;
using System.Linq;

namespace SourceFileManagement.TableGenerator
{
    public static class StringDistance
    {
        /// <summary>
        /// Uses (|s|+1)·(|t|+1) cells. Row and column zero hold the cost of building a prefix from
        /// nothing.
        /// </summary>
        public static int DamerauLevenshteinDistance(string s, string t)
        {
            var bounds = new { Height = s.Length + 1, Width = t.Length + 1 };
            int[,] matrix = new int[bounds.Height, bounds.Width];
            for (int height = 0; height < bounds.Height; height++) { matrix[height, 0] = height; };
            for (int width = 0; width < bounds.Width; width++) { matrix[0, width] = width; };
            for (int height = 1; height < bounds.Height; height++)
            {
                for (int width = 1; width < bounds.Width; width++)
                {
                    int cost = (s[height - 1] == t[width - 1]) ? 0 : 1;
                    var insertion = matrix[height, width - 1] + 1;
                    var deletion = matrix[height - 1, width] + 1;
                    var substitution = matrix[height - 1, width - 1] + cost;
                    var distance = Math.Min(insertion, Math.Min(deletion, substitution));
                    // Counts two swapped neighbours as one edit, so "ab" to "ba" costs 1 instead
                    // of 2.
                    if (height > 1 && width > 1 && s[height - 1] == t[width - 2] && s[height - 2] == t[width - 1])
                    {
                        distance = Math.Min(distance, matrix[height - 2, width - 2] + cost);
                    }                        
                    matrix[height, width] = distance;                                                            
                }
            }
            return matrix[bounds.Height - 1, bounds.Width - 1];
        }

        /// <summary>
        /// Both strings empty gives 0, and exactly one empty gives 1. Otherwise distance divided by
        /// the longer length: "abc" and "abd" give 1/3.
        /// </summary>
        public static float DamerauLevenshteinDistanceRatio(string s, string t)
        {
            if (s.Length == 0 && t.Length == 0)
            {
                return 0;
            }
            if (s.Length == 0 || t.Length == 0)
            {
                return 1;
            }
            var dltDistance = DamerauLevenshteinDistance(s, t);
            var maxLen = Math.Max(s.Length, t.Length);
            return (float)dltDistance / (float)maxLen;
        }
    }
}
