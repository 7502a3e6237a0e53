/*
 * Identifies where in a model a logged item applies and classifies that location once, at
 * construction. The five location strings are csin, worksheet, company-specific name, period and
 * defined name. The constructor stores them and then runs InferType, whose five predicates test
 * which strings are filled. The result is fixed in Type. Equality and hashing use only the five
 * strings, and Type follows from them, so two equal values always share a Type.
 */
using System;

namespace ResearchUtilities.DatabaseInteractions.ModelCheckLogging
{
    public readonly struct LogItemIndexFields
    {
        public LogItemIndexFields(
            string csin = null,
            string worksheetName = null,
            string companySpecificName = null,
            string period = null,
            string definedName = null)
        {
            // A struct constructor must assign every field before this can be passed to a method.
            // Type therefore gets a placeholder before InferType reads the copy.
            Type = LogItemIndexType.Ambiguous;
            Csin = csin;
            CompanySpecificName = companySpecificName;
            WorksheetName = worksheetName;
            Period = period;
            DefinedName = definedName;
            Type = InferType(this);
        }

        public LogItemIndexType Type { get; }

        public string Csin { get; }

        public string WorksheetName { get; }

        public string CompanySpecificName { get; }

        public string Period { get; }

        public string DefinedName { get; }

        /// <summary>
        /// All five patterns need a non-empty csin and differ in which other strings are filled, so
        /// at most one can match and their order does not change the result. Example: csin,
        /// worksheet, company-specific name and period filled with no defined name give Cell.
        /// Dropping the period gives Row. A defined name together with a worksheet fits no pattern
        /// and gives Ambiguous.
        /// </summary>
        private static LogItemIndexType InferType(LogItemIndexFields logItemIndexFields)
        {
            if (IsModelBasisItem(logItemIndexFields))
            {
                return LogItemIndexType.Model;
            }

            if (IsWorksheetBasisItem(logItemIndexFields))
            {
                return LogItemIndexType.Worksheet;
            }

            if (IsDefinedNameBasisItem(logItemIndexFields))
            {
                return LogItemIndexType.DefinedName;
            }

            if (IsRowBasisItem(logItemIndexFields))
            {
                return LogItemIndexType.Row;
            }

            if (IsCellBasisItem(logItemIndexFields))
            {
                return LogItemIndexType.Cell;
            }

            return LogItemIndexType.Ambiguous;
        }

        /// <summary>
        /// Type is left out because it follows from the five strings. The comparison is ordinal, so
        /// null and an empty string differ here, although InferType treats both as empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LogItemIndexFields)
            {
                LogItemIndexFields compObj = (LogItemIndexFields)obj;

                return compObj.Csin == this.Csin &&
                       compObj.WorksheetName == this.WorksheetName &&
                       compObj.CompanySpecificName == this.CompanySpecificName &&
                       compObj.Period == this.Period &&
                       compObj.DefinedName == this.DefinedName;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashing the same five strings through a value tuple keeps GetHashCode consistent
            // with Equals.
            return (Csin, WorksheetName, CompanySpecificName, Period, DefinedName).GetHashCode();
        }

        private static bool IsModelBasisItem(LogItemIndexFields indexFields)
        {
            return !string.IsNullOrEmpty(indexFields.Csin) &&
                   string.IsNullOrEmpty(indexFields.DefinedName) &&
                   string.IsNullOrEmpty(indexFields.WorksheetName) &&
                   string.IsNullOrEmpty(indexFields.CompanySpecificName) &&
                   string.IsNullOrEmpty(indexFields.Period);
        }

        private static bool IsWorksheetBasisItem(LogItemIndexFields indexFields)
        {
            return !string.IsNullOrEmpty(indexFields.Csin) &&
                   string.IsNullOrEmpty(indexFields.DefinedName) &&
                   !string.IsNullOrEmpty(indexFields.WorksheetName) &&
                   string.IsNullOrEmpty(indexFields.CompanySpecificName) &&
                   string.IsNullOrEmpty(indexFields.Period);
        }

        private static bool IsDefinedNameBasisItem(LogItemIndexFields indexFields)
        {
            return !string.IsNullOrEmpty(indexFields.Csin) &&
                   !string.IsNullOrEmpty(indexFields.DefinedName) &&
                   string.IsNullOrEmpty(indexFields.WorksheetName) &&
                   string.IsNullOrEmpty(indexFields.CompanySpecificName) &&
                   string.IsNullOrEmpty(indexFields.Period);
        }

        private static bool IsRowBasisItem(LogItemIndexFields indexFields)
        {
            return !string.IsNullOrEmpty(indexFields.Csin) &&
                   string.IsNullOrEmpty(indexFields.DefinedName) &&
                   !string.IsNullOrEmpty(indexFields.WorksheetName) &&
                   !string.IsNullOrEmpty(indexFields.CompanySpecificName) &&
                   string.IsNullOrEmpty(indexFields.Period);
        }

        private static bool IsCellBasisItem(LogItemIndexFields indexFields)
        {
            return !string.IsNullOrEmpty(indexFields.Csin) &&
                   string.IsNullOrEmpty(indexFields.DefinedName) &&
                   !string.IsNullOrEmpty(indexFields.WorksheetName) &&
                   !string.IsNullOrEmpty(indexFields.CompanySpecificName) &&
                   !string.IsNullOrEmpty(indexFields.Period);
        }
    }

    public enum LogItemIndexType
    {
        /// <summary>
        /// Ambiguous is 0, so a default LogItemIndexFields reports Ambiguous.
        /// </summary>
        Ambiguous,
        Cell,
        Row,
        Worksheet,
        DefinedName,
        Model,
    }
}
