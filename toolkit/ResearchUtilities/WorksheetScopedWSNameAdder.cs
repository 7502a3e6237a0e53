/*
 * Writes worksheet-scoped defined names that describe a sheet's layout: its Lanvora name and type,
 * the bounds of its working range, and the rows that hold period data. Two entry points handle
 * supplemental sheets. In both, LoadSSW first marks the sheet as a supplemental standard sheet and
 * reloads the wrapper's list, so the lookup by sheet name that follows can find it. The third
 * entry point takes any Lanvora worksheet and adds range and period names only for standard ones.
 * Every entry point ends by reloading the names manager so that later reads see the new names.
 */
using GardaNia;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using XlInterface;
using StandardSupplementalWorksheet = QuavaNix.LanvoraWorksheets.StandardSupplementalWorksheet;

namespace ResearchUtilities
{
    public static class WorksheetScopedWSNameAdder
    {
        /// <summary>
        /// Supplemental sheets are assumed to have their column headers in row 5 and their data
        /// starting in column C.
        /// </summary>
        private const int DefaultColumnHeaderRow = 5;
        private const int DefaultStartColumn = 3;
        /// <summary>
        /// The annotation row is used only when the header sits at the default row.
        /// </summary>
        private const int PAnnotationRow = 2;

        public static StandardSupplementalWorksheet AddWorksheetScopedWSNamesToSSW(IWorksheet worksheet)
        {
            // This overload builds its own LanvoraWorkbook over the whole workbook instead of
            // taking one from the caller.
            var workbook = new LanvoraWorkbook(worksheet.Workbook);
            LoadSSW(worksheet, workbook);
            // The lookup succeeds only because LoadSSW has just reloaded the supplemental sheets.
            var lanvoraWorksheet = workbook.StandardSupplementalWorksheets[worksheet.Name];
            AddLanvoraWorksheetMetadataWSNames(lanvoraWorksheet);
            AddWorkingRangeWSNames(lanvoraWorksheet);
            AddPeriodMetaDataWSNames(lanvoraWorksheet);
            workbook.NamesManager.Reload();
            return lanvoraWorksheet;
        }

        /// <summary>
        /// This method is called from two different places that need to do apparently the same task of generating
        /// ws names for the ssws. The reason that this is needed is because new images of workbooks need ws names, but
        /// if you're going through sync update pipeline then the lanvoraWorkbook passed has been scoped to MdsWorksheet
        /// selection, which makes worksheet.GetLastRow() and others only search within the selection and not the entire
        /// workbook which causes null ranges
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="lanvoraWorkbook"></param>
        public static void AddWorksheetScopedWSNamesToSSW(LanvoraWorkbook lanvoraWorkbook, IWorksheet worksheet)
        {
            LoadSSW(worksheet, lanvoraWorkbook);
            var lanvoraWorksheet = lanvoraWorkbook.StandardSupplementalWorksheets[worksheet.Name];
            AddLanvoraWorksheetMetadataWSNames(lanvoraWorksheet);
            AddWorkingRangeWSNames(lanvoraWorksheet);
            AddPeriodMetaDataWSNames(lanvoraWorksheet);
            lanvoraWorkbook.NamesManager.Reload();
        }

        public static void AddWorksheetScopedWSNamesToLanvoraWorksheet(LanvoraWorksheet lanvoraWorksheet)
        {
            AddLanvoraWorksheetMetadataWSNames(lanvoraWorksheet);
            // Non-standard sheets get only the name and type names.
            if (lanvoraWorksheet is StandardWorksheet standardWldWorksheet)
            {
                AddWorkingRangeWSNames(standardWldWorksheet);
                AddPeriodMetaDataWSNames(standardWldWorksheet);
            }
            lanvoraWorksheet.LanvoraWorkbook.NamesManager.Reload();
        }

        private static void LoadSSW(IWorksheet worksheet, LanvoraWorkbook lanvoraWorkbook)
        {
            // Values are quoted so each name evaluates to a text string, and overwrite replaces
            // any earlier definition.
            worksheet.Workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.HasWorkingRange, worksheet.Name, @"""TRUE""", overwrite: true);
            worksheet.Workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.WorkingRangeType, worksheet.Name, @"""" + LanvoraNames.WorksheetStructure.WorkingRange.WorkingRangeTypes.Standard + @"""", overwrite: true);
            worksheet.Workbook.AddName(LanvoraNames.WorksheetStructure.WorksheetType, worksheet.Name, @"""" + LanvoraNames.WorksheetStructure.WorksheetTypes.Supplemental + @"""", overwrite: true);
            // Reloading makes the wrapper recognise the sheet as supplemental under the names just
            // written.
            lanvoraWorkbook.ReloadSupplementalSheets();
        }

        /// <summary>
        /// This method adds LanvoraWorksheet specific names like name and type
        /// </summary>
        /// <param name="lanvoraWorksheet"></param>
        private static void AddLanvoraWorksheetMetadataWSNames(LanvoraWorksheet lanvoraWorksheet)
        {
            var name = lanvoraWorksheet.Name;
            // A supplemental sheet gets the supplemental type; any other sheet uses its own name
            // as its type, so a sheet named Model gets type Model.
            var type = lanvoraWorksheet is StandardSupplementalWorksheet ? LanvoraNames.WorksheetStructure.WorksheetTypes.Supplemental : name;
            var workbook = lanvoraWorksheet.Worksheet.Workbook;
            workbook.AddName(LanvoraNames.WorksheetStructure.LanvoraName, name, $@"""{name}""", overwrite: true);
            workbook.AddName(LanvoraNames.WorksheetStructure.WorksheetType, name, $@"""{type}""", overwrite: true);
        }

        private static void AddWorkingRangeWSNames(StandardWorksheet standardWorksheet)
        {
            IRange columnHeaderRow;
            IRange firstWorkingRow;
            IRange firstWorkingColumn;
            IRange lastWorkingRowCell;
            IRange expectedLastRow;
            // Column A is always the row title column.
            var rowTitleColumn = standardWorksheet.Worksheet.GetCell(1,1).EntireColumn;
            var workbook = standardWorksheet.Worksheet.Workbook;

            if (standardWorksheet is StandardSupplementalWorksheet)
            {
                // Supplemental sheets use a fixed layout: header at row 5, first working row 6,
                // first working column C, and the last row and column taken from the last data
                // cell.
                columnHeaderRow = standardWorksheet.Worksheet.GetCell(DefaultColumnHeaderRow, 1).EntireRow;
                firstWorkingRow = columnHeaderRow.Offset(rowOffset: 1, columnOffset: 0);
                firstWorkingColumn = standardWorksheet.Worksheet.GetCell(1, DefaultStartColumn).EntireColumn;
                lastWorkingRowCell = standardWorksheet.Worksheet.GetLastDataCell(); // lastRow EntireColumn covers all non empty cells
                expectedLastRow = standardWorksheet.Worksheet.GetLastRow();
            }
            else
            {
                columnHeaderRow = standardWorksheet.GetCommonColumnHeaderRange();
                firstWorkingRow = standardWorksheet.Worksheet.GetCell(standardWorksheet.FirstWorkingRangeRowNumber, 1).EntireRow;
                firstWorkingColumn = standardWorksheet.Worksheet.GetCell(1, standardWorksheet.FirstWorkingColumnNumber).EntireColumn;
                // Moving the last working row to the last column gives one cell, whose entire
                // column and entire row become the last column and last row names.
                lastWorkingRowCell = standardWorksheet.GetLastWorkingRow().ChangeColumns(standardWorksheet.GetLastColumnNumber(false));
                expectedLastRow = standardWorksheet.GetExpectedLastRow();
            }

            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.FirstRow, standardWorksheet.Name, firstWorkingRow, true);
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.FirstColumn, standardWorksheet.Name, firstWorkingColumn, true);
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.LastColumn, standardWorksheet.Name, lastWorkingRowCell.EntireColumn, true);
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.LastRow, standardWorksheet.Name, lastWorkingRowCell.EntireRow, true);

            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodColumnIndexRow, standardWorksheet.Name, columnHeaderRow, true);
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.RowTitleIndexColumn, standardWorksheet.Name, rowTitleColumn, true);
            // This LastRow is the sheet-level expected last row, which is separate from the
            // working range's last row.
            workbook.AddName(LanvoraNames.WorksheetStructure.LastRow, standardWorksheet.Name, expectedLastRow.EntireRow, true);

            // For standard sheets reached through AddWorksheetScopedWSNamesToLanvoraWorksheet,
            // these two flags are written only here, because LoadSSW is not called on that path.
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.HasWorkingRange, standardWorksheet.Name, @"""TRUE""");
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.WorkingRangeType, standardWorksheet.Name, @"""" + LanvoraNames.WorksheetStructure.WorkingRange.WorkingRangeTypes.Standard + @"""");
        }

        private static void AddPeriodMetaDataWSNames(StandardWorksheet standardWorksheet)
        {
            var columnHeaderRow = standardWorksheet.Worksheet.Workbook.GetRangeByName(standardWorksheet.ColumnHeaderName);
            // The period end date row is taken to be the row directly above the column header row.
            var periodEndRow = columnHeaderRow.Offset(-1, 0);
            var workbook = standardWorksheet.Worksheet.Workbook;

            // Example: with the header in row 5, the period end date is row 4, period days is row
            // 3 and annotation is row 2; any other header row gets only the period end date name.
            if(columnHeaderRow.Row == DefaultColumnHeaderRow) // specific to worksheets with default header row
            {
                var periodMetadataRow = columnHeaderRow.Offset(-2, 0);
                var annotationRow = columnHeaderRow.Worksheet.GetCell(PAnnotationRow, 1).EntireRow;
                workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays, standardWorksheet.Name, periodMetadataRow, true);
                workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodAnnotation, standardWorksheet.Name, annotationRow, true);
            }
            
            workbook.AddName(LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodEndDate, standardWorksheet.Name, periodEndRow, true);
        }
    }
}
