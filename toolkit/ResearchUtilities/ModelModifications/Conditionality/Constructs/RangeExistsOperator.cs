/*
 * Tests that every listed name resolves to a range in the workbook; the names are converted to
 * strings at construction. A null workbook always yields false. With a workbook, an empty list
 * yields true.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;

namespace ResearchUtilities.ModelModifications.Conditionality.Constructs
{
    public class RangeExistsOperator : LogicalOperator
    {
        private readonly List<string> _rowNames;
        private readonly LanvoraWorkbook _lanvoraWorkbook;

        public RangeExistsOperator(List<object> rowNames, LanvoraWorkbook lanvoraWorkbook)
        {
            _rowNames = rowNames.Select(x => x.ToString()).ToList();
            _lanvoraWorkbook = lanvoraWorkbook;
        }

        protected override bool Evaluate()
        {
            return _lanvoraWorkbook != null &&
                _rowNames.All(n => _lanvoraWorkbook.Workbook.GetRangeByName(n) != null);
        }
    }
}
