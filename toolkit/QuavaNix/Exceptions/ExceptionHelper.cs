/*
 * Central table of error codes and their display titles. Each exception class reads its own
 * constant here and looks up the matching title in ErrorTitles, so a new code needs both a
 * constant and a dictionary entry.
 */
using System.Collections.Generic;

namespace QuavaNix.Exceptions
{
    public class ExceptionHelper
    {   
        /// <summary>
        /// Codes act as dictionary keys, so each must be distinct; a repeated key would make the
        /// collection initializer throw on Add, failing the static initialization on first use of
        /// the class.
        /// </summary>
        public const string ColumnManagerExceptionCode = "1.2.0";
        public const string IndexedCellExceptionCode = "1.3.0";
        public const string InvalidColumnExceptionCode = "1.4.0";
        public const string InvalidCsinExceptionCode = "1.5.0";
        public const string IllegalModelVersionExceptionCode = "1.6.0";
        public const string InvalidPeriodExceptionCode = "1.7.0";
        public const string InvalidTransitionPeriodTypeExceptionCode = "1.8.0";
        public const string MultipleZCsinNamesInSingleRowExceptionCode = "1.9.0";
        public const string NoCsinExceptionCode = "1.10.0";
        public const string NoMetaAvailableExceptionCode = "1.11.0";
        public const string NotLanvoraWorkbookExceptionCode = "1.12.0";
        public const string InvalidFiscalPeriodDayExceptionCode = "1.13.0";

        /// <summary>
        /// Keys use the default ordinal comparer, so a lookup must use the exact constant text. A
        /// code with no entry makes the indexer throw KeyNotFoundException, which would surface
        /// from inside an exception constructor.
        /// </summary>
        public static readonly Dictionary<string, string> ErrorTitles = new Dictionary<string, string>
            {
                { ColumnManagerExceptionCode, "ColumnManager error" },
                { IndexedCellExceptionCode, "IndexedCell error" },
                { InvalidColumnExceptionCode, "Invalid column" },
                { InvalidCsinExceptionCode, "Invalid CSIN" },
                { IllegalModelVersionExceptionCode, "Illegal model version" },
                { InvalidPeriodExceptionCode, "Invalid period" },
                { InvalidTransitionPeriodTypeExceptionCode, "Invalid transition period type" },
                { MultipleZCsinNamesInSingleRowExceptionCode, "Multiple ZCSIN names in single row" },
                { NoCsinExceptionCode, "No CSIN" },
                { NoMetaAvailableExceptionCode, "No Meta available" },
                { NotLanvoraWorkbookExceptionCode, "Not a Lanvora workbook" },
                { InvalidFiscalPeriodDayExceptionCode, "Invalid fiscal period day" }
            };
    }
}
