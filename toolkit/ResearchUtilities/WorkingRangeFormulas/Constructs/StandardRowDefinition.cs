/*
 * Describes a standard row: its name, its title cell text or formula, and its relational formulas
 * keyed by PeriodCollection. The formulas go into one of five dictionaries chosen by period layout
 * and, for the Qhfy layout, by QhfyPeriodCollectionType. The constructor fills at most one of them
 * and leaves the rest null. StandardRowHandler later reads back the dictionary matching the target
 * layout, and the public setters also let JSON deserialization fill any of them.
 */
using System.Collections.Generic;
using QuavaNix.ColumnManagement.Constants;
using XlInterface;

namespace ResearchUtilities.WorkingRangeFormulas.Constructs {
    public class StandardRowDefinition {
        public string RowName { get; set; }

        public string TitleCellDescription { get; set; }
        public string TitleCellFormula { get; set; }

        public Dictionary<PeriodCollection, string> QfyRelationalFormulasByPeriodCollection { get; set; }
        public Dictionary<PeriodCollection, string> HfyRelationalFormulasByPeriodCollection { get; set; }
        /// <summary>
        /// The constructor never sets this; StandardRowHandler falls back to it for the Qhfy layout
        /// when the matching Qhfy dictionary is null.
        /// </summary>
        public Dictionary<PeriodCollection, string> DefaultQhfyRelationalFormulasByPeriodCollection { get; set; }

        public Dictionary<PeriodCollection, string> QhfyAllStatementsEmptyInQRelationalFormulasByPeriodCollection {
            get;
            set;
        }

        public Dictionary<PeriodCollection, string> QhfyBsCfsEmptyInQRelationalFormulasByPeriodCollection {
            get;
            set;
        }

        public StandardRowDefinition() {}

        public StandardRowDefinition(string rowName,
                                     IRange titleCell,
                                     Dictionary<PeriodCollection, string> relationalFormulasByPeriodCollection,
                                     PeriodLayout periodLayout,
                                     QhfyPeriodCollectionType qhfyPeriodCollectionType) {
            RowName = rowName;
            // An empty cell value or formula gives null here, and SetTitleCell then skips that
            // property.
            TitleCellDescription = titleCell.Value?.ToString();
            TitleCellFormula = titleCell.Formula?.ToString();

            // The same dictionary instance is stored, not copied. A layout other than the three
            // handled leaves every dictionary null.
            switch (periodLayout) {
            case PeriodLayout.QuarterFiscalYear:
                QfyRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;

                break;
            case PeriodLayout.HalfFiscalYear:
                HfyRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;

                break;
            case PeriodLayout.Qhfy:
                // Any other Qhfy type value leaves all dictionaries null, and
                // SetWorkingRangeFormulas would then throw for this layout.
                switch (qhfyPeriodCollectionType) {
                case QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ:
                    QhfyAllStatementsEmptyInQRelationalFormulasByPeriodCollection =
                        relationalFormulasByPeriodCollection;

                    break;
                case QhfyPeriodCollectionType.QhfyBsCfsEmptyInQ:
                    QhfyBsCfsEmptyInQRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;

                    break;
                }

                break;
            }
        }

        /// <summary>
        /// Chooses which Qhfy dictionary the constructor fills and which one the handler reads
        /// back.
        /// </summary>
        public enum QhfyPeriodCollectionType {
            QhfyAllStatementsEmptyInQ,
            QhfyBsCfsEmptyInQ
        }
    }
}
