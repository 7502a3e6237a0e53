/*
 * Holds the bounds of one named worksheet's diff: the row and column span in the modified
 * workbook, the span in the origin workbook, and the scratchwork column span. The constructor only
 * stores these numbers. The one derived member, ModifiedRangeToDiff, builds the modified range
 * from them when read, so it reflects the bounds given at construction.
 */
using QuavaNix.Construct;
using XlInterface;

namespace WorkbookDiffer.Constructs
{
    /// <summary>
    /// The rows and columns of one worksheet to diff, in the modified and in the origin workbook
    /// </summary>
    public class WorksheetDifferProperties
    {
        /// <summary>
        /// Every int argument has the same type, so a swapped pair still compiles. Keep the order:
        /// modified rows, modified columns, origin rows, origin columns, then scratchwork columns.
        /// </summary>
        public WorksheetDifferProperties(string worksheetName, StandardWorksheet modifiedWorksheet, StandardWorksheet originWorksheet,
            int modifiedStartRowNumber, int modifiedEndRowNumber, int modifiedStartColumnNumber, int modifiedEndColumnNumber,
            int originStartRowNumber, int originEndRowNumber, int originStartColumnNumber, int originEndColumnNumber,
            int scratchworkStartColumnNumber, int scratchworkEndColumnNumber)
        {
            WorksheetName = worksheetName;
            ModifiedWorksheet = modifiedWorksheet;
            OriginWorksheet = originWorksheet;
            ModifiedStartRowNumber = modifiedStartRowNumber;
            ModifiedEndRowNumber = modifiedEndRowNumber;
            ModifiedStartColumnNumber = modifiedStartColumnNumber;
            ModifiedEndColumnNumber = modifiedEndColumnNumber;
            OriginStartRowNumber = originStartRowNumber;
            OriginEndRowNumber = originEndRowNumber;
            OriginStartColumnNumber = originStartColumnNumber;
            OriginEndColumnNumber = originEndColumnNumber;
            ScratchworkStartColumnNumber = scratchworkStartColumnNumber;
            ScratchworkEndColumnNumber = scratchworkEndColumnNumber;
        }

        public string WorksheetName { get; }
        public StandardWorksheet ModifiedWorksheet { get; }
        public StandardWorksheet OriginWorksheet { get; }
        /// <summary>
        /// An end row below the start row marks a section with no rows. For example, start 10 and
        /// end 9 make ModifiedRangeToDiff return null without touching the worksheet.
        /// </summary>
        public int ModifiedStartRowNumber { get; }
        public int ModifiedEndRowNumber { get; }
        /// <summary>
        /// ModifiedRangeToDiff passes the column bounds to GetRange together with the row bounds.
        /// </summary>
        public int ModifiedStartColumnNumber { get; }
        public int ModifiedEndColumnNumber { get; }
        /// <summary>
        /// The origin bounds are only stored here, and nothing in this class builds a range from
        /// them.
        /// </summary>
        public int OriginStartRowNumber { get; }
        public int OriginEndRowNumber { get; }
        public int OriginStartColumnNumber { get; }
        public int OriginEndColumnNumber { get; }
        /// <summary>
        /// The scratchwork span is stored separately from the diffed column span and plays no part
        /// in ModifiedRangeToDiff.
        /// </summary>
        public int ScratchworkStartColumnNumber { get; }
        public int ScratchworkEndColumnNumber { get; }

        /// <summary>
        /// The range of the modified worksheet to diff, or null when it has no rows
        /// </summary>
        public IRange ModifiedRangeToDiff => ModifiedEndRowNumber < ModifiedStartRowNumber
            ? null
            : ModifiedWorksheet.Worksheet.GetRange(ModifiedStartRowNumber, ModifiedStartColumnNumber, ModifiedEndRowNumber, ModifiedEndColumnNumber);
    }
}
