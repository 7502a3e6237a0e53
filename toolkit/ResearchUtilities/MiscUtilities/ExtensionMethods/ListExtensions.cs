/*
 * List helpers for the median of doubles and for cutting a sequence into fixed-size chunks.
 */
using System.Collections.Generic;
using System.Linq;

namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class ListExtensions
    {
        public static double Median(this List<double> values)
        {
            // Sorts the caller's list in place: [4,1,3,2] becomes [1,2,3,4] and the median is
            // (2+3)/2 = 2.5, while an odd count takes the middle element. An empty list has no
            // valid index and throws.
            values.Sort();
            int num = values.Count;
            double median = 0.0;
            if (num % 2 == 0)
            {
                median = (values[(num / 2) - 1] + values[num / 2]) / 2;
            }
            else
            {
                median = values[num / 2];
            }
            return median;
        }

        public static IEnumerable<List<T>> Split<T>(this List<T> values, int size)
        {
            // Runs lazily on enumeration; 5 items with size 2 give chunks of 2, 2 and 1, each a
            // copy made by GetRange.
            for (int i = 0; i < values.Count; i += size)
                yield return values.GetRange(i, System.Math.Min(size, values.Count - i));
        }
        public static IEnumerable<IEnumerable<T>> ChunkBy<T>(this IEnumerable<T> values, int size)
        {
            // The chunk number is index / size, and GroupBy keeps first-seen order, so chunks come
            // out in sequence order.
            return values
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / size)
                .Select(x => x.Select(v => v.Value));
        }
    }
}
