/*
 * Holds one row's company-specific name together with two column-keyed cell maps, one from each
 * workbook. The constructor stores the custom map as ModifiedCellsInRow. Both dictionaries are
 * kept by reference, so copies of this struct share them.
 */
using QuavaNix.ColumnManagement.Construct;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using XlInterface;

namespace WorkbookDiffer.Constructs
{
    public struct RowDiffProperties
    {
        public string CompanySpecificRowName { get; }
        public Dictionary<Column, IRange> ModifiedCellsInRow { get; }
        public Dictionary<Column, IRange> OriginCellsInRow { get; }

        public RowDiffProperties(string companySpecificRowName, Dictionary<Column, IRange> customCellsInRow, Dictionary<Column, IRange> originalCellsInRow)
        {
            CompanySpecificRowName = companySpecificRowName;
            ModifiedCellsInRow = customCellsInRow;
            OriginCellsInRow = originalCellsInRow;
        }
    }
}
