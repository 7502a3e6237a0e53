// Stands in for IntervalTree<TKey, TValue> of the RangeTree package (not served): a list of closed intervals
// with their values, queried for overlaps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IntervalTree
{
    /// <summary>
    /// Unlike the package's tree, this stub has no Remove, Clear, Min, Max or Values members.
    /// </summary>
    public class IntervalTree<TKey, TValue> : IEnumerable<RangeValuePair<TKey, TValue>>
    {
        private readonly List<RangeValuePair<TKey, TValue>> items = new List<RangeValuePair<TKey, TValue>>();
        private readonly IComparer<TKey> comparer = Comparer<TKey>.Default;

        public int Count => items.Count;

        public void Add(TKey from, TKey to, TValue value)
        {
            if (comparer.Compare(from, to) > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(from), $"{nameof(from)} cannot be larger than {nameof(to)}");
            }

            items.Add(new RangeValuePair<TKey, TValue>(from, to, value));
        }

        public IEnumerable<TValue> Query(TKey value)
        {
            return Query(value, value);
        }

        /// <summary>
        /// Each query walks every stored interval in a list, where the package searches a tree.
        /// </summary>
        public IEnumerable<TValue> Query(TKey from, TKey to)
        {
            return items.Where(i => comparer.Compare(i.From, to) <= 0 && comparer.Compare(i.To, from) >= 0)
                .Select(i => i.Value)
                .ToList();
        }

        public IEnumerator<RangeValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
