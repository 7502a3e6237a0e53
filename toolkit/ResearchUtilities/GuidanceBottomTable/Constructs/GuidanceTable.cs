/*
 * Looks up by name the ranges that make up each guidance table: the table itself plus its
 * report-date, applicable-period and optional is-latest rows. These ranges are cached until Reload
 * is called again. The three row ranges are stretched with ChangeColumns from column 1 to the
 * Model worksheet's last column. GuidanceTables builds the quarterly, half-year and annual tables
 * from fixed names, and picks a first table and the remaining ones according to which table ranges
 * exist.
 */
using QuavaNix;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.GuidanceBottomTable.Constructs
{
    public class GuidanceTable : IGuidanceTable
    {
        private LanvoraWorkbook _lanvoraWorkbook;

        /// <summary>
        /// The constructor resolves all ranges at once; a name that resolves to null leaves the
        /// matching property null instead of failing.
        /// </summary>
        public GuidanceTable(LanvoraWorkbook lanvoraWorkbook, string tableName, string reportDateName, string applicablePeriodName, string? isLatestName = null)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            
            TableName = tableName;
            ReportDateName = reportDateName;
            ApplicablePeriodName = applicablePeriodName;
            IsLatestName = isLatestName;
            Reload();
        }

        public string TableName { get; init; }

        public string ReportDateName { get; init; }

        public string ApplicablePeriodName { get; init; }

        public string? IsLatestName { get; }

        public bool TableRangeExists() => TableRange is not null;

        public IRange? TableRange { get; private set; }

        public IRange? ReportDate { get; private set; }

        public IRange? ApplicablePeriod { get; private set; }

        public IRange? IsLatest { get; private set; }

        /// <summary>
        /// Must be called again after the workbook or the Model's last column changes, because the
        /// properties keep the ranges found at the previous call.
        /// </summary>
        public void Reload()
        {
            var lastColumnNumber = _lanvoraWorkbook.Model.GetLastColumnNumber();

            TableRange = _lanvoraWorkbook.Workbook.GetRangeByName(TableName); 
            ReportDate = _lanvoraWorkbook.Workbook.GetRangeByName(ReportDateName)?.ChangeColumns(1, lastColumnNumber);
            ApplicablePeriod = _lanvoraWorkbook.Workbook.GetRangeByName(ApplicablePeriodName)?.ChangeColumns(1, lastColumnNumber);
            // The quarterly table has no is-latest name, so IsLatest stays null for it.
            IsLatest = IsLatestName is not null ? _lanvoraWorkbook.Workbook.GetRangeByName(IsLatestName)?.ChangeColumns(1, lastColumnNumber) : null;
        }

        public IRange? GetLastRowInTable()
        {
            if (TableRange is not null)
            {
                // For a table that starts at row 40 and has 10 rows, this gives 49, which is
                // passed to ChangeRows.
                var relativeLastRowNumber = (TableRange.Row + TableRange.RowsCount) - 1;
                return TableRange.ChangeRows(relativeLastRowNumber);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct strings of the non-null values in the column picked by
        /// ChangeColumns(2), or null when the table range is missing.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string?>? GetAddedDataNames() => TableRange?.ChangeColumns(2).GetCells().Where(c => c.Value is not null).Select(c => c.Value.ToString()).Distinct();

        public IRange? GetDataRowRange()
        {
            var lastTableRow = GetLastRowInTable();
            // Requires at least one row between the applicable-period row and the last table row.
            // With period row 42 and last row 49 the result spans rows 43 to 48, while period row
            // 48 gives null.
            if ((ApplicablePeriod is not null) && (lastTableRow is not null) && ApplicablePeriod.Row < lastTableRow.Row - 1)
            {
                // TableRange is non-null here because lastTableRow can only be non-null when
                // TableRange is.
                return TableRange!.ChangeRows(ApplicablePeriod.Row + 1, lastTableRow.Row - 1);
            }
            else
            {
                return null;
            }
        }
    }

    public class GuidanceTables
    {
        private LanvoraWorkbook _lanvoraWorkbook;

        public GuidanceTables(LanvoraWorkbook lanvoraWorkbook)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            // Only the half-year and annual tables get an is-latest name.
            QuarterlyGuidanceTable = new GuidanceTable(_lanvoraWorkbook, "tb_Guidance_Q", "MO_SNA_Guidance_ReportDate_Q", "MO_SNA_Guidance_ApplicablePeriod_Q");
            HalfYearGuidanceTable = new GuidanceTable(_lanvoraWorkbook, "tb_Guidance_HY", "MO_SNA_Guidance_ReportDate_HY", "MO_SNA_Guidance_ApplicablePeriod_HY", "MO_SNA_Guidance_IsLatest_HY");
            AnnualGuidanceTable = new GuidanceTable(_lanvoraWorkbook, "tb_Guidance_FY", "MO_SNA_Guidance_ReportDate_FY", "MO_SNA_Guidance_ApplicablePeriod_FY", "MO_SNA_Guidance_IsLatest_FY");
        }

        public IGuidanceTable QuarterlyGuidanceTable { get; private set; }

        public IGuidanceTable HalfYearGuidanceTable { get; private set; }

        public IGuidanceTable AnnualGuidanceTable { get; private set; }

        /// <summary>
        /// Checks quarterly, then half-year, then annual, and returns the first whose table range
        /// exists.
        /// </summary>
        public IGuidanceTable? GetFirstGuidanceTable()
        {
            if (QuarterlyGuidanceTable.TableRangeExists())
            {
                return QuarterlyGuidanceTable;
            }
            else if (HalfYearGuidanceTable.TableRangeExists())
            {
                return HalfYearGuidanceTable;
            }
            else if (AnnualGuidanceTable.TableRangeExists())
            {
                return AnnualGuidanceTable;
            }
            else
            {
                return null;
            }
        }

        public List<IGuidanceTable> GetAllButFirstGuidanceTables()
        {
            bool quarterlyExists = QuarterlyGuidanceTable.TableRangeExists();
            bool halfYearExists = HalfYearGuidanceTable.TableRangeExists();
            bool annualExists = AnnualGuidanceTable.TableRangeExists();

            // Accepted layouts are none, quarterly with annual, half-year with annual, or all
            // three. In each case the first existing table is left out of the result.
            if (!quarterlyExists && !halfYearExists && !annualExists)
            {
                return new List<IGuidanceTable>();
            }
            else if (quarterlyExists && !halfYearExists && annualExists)
            {
                return new List<IGuidanceTable>() { AnnualGuidanceTable };
            }
            else if (!quarterlyExists && halfYearExists && annualExists)
            {
                return new List<IGuidanceTable>() { AnnualGuidanceTable };
            }
            else if (quarterlyExists && halfYearExists && annualExists)
            {
                return new List<IGuidanceTable>() { HalfYearGuidanceTable, AnnualGuidanceTable };
            }
            else
            {
                // Every other combination throws, including any single table on its own or
                // quarterly with half-year but no annual.
                throw new Exception("All models should follow cases above. However, the current model falls outside of acceptable cases.");
            }
        }

        public void Reload()
        {
            QuarterlyGuidanceTable.Reload();
            HalfYearGuidanceTable.Reload();
            AnnualGuidanceTable.Reload();
        }
    }

}
