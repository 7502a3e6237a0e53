// Stands in for the parameterized properties of Excel's type library (Range.Address[...], Range.Offset[...],
// Range.Resize[...], Range.End[...], Range.Characters[...], Worksheet.Range[...]): C# reads them as indexers.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public sealed class Indexed<T>
    {
        private readonly Func<object[], T> _get;

        public Indexed(Func<object[], T> get)
        {
            _get = get;
        }

        public T this[object a, object b = null, object c = null, object d = null, object e = null] =>
            _get(new[] { a, b, c, d, e });

        /// <summary>True where a COM optional argument was left out (null or Type.Missing).</summary>
        public static bool IsMissing(object o) => o == null || o is System.Reflection.Missing;
    }
}
