// Stands in for RangeValuePair<TKey, TValue> of the RangeTree package (not served): one interval and its value.
namespace IntervalTree
{
    public readonly struct RangeValuePair<TKey, TValue>
    {
        public RangeValuePair(TKey from, TKey to, TValue value)
        {
            From = from;
            To = to;
            Value = value;
        }

        public TKey From { get; }
        public TKey To { get; }
        public TValue Value { get; }
    }
}
