using System.Collections.Generic;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Construct;
using XlInterface;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Defines a standard worksheet row
    /// </summary>
    public class StandardRowDefinition
    {
        /// <summary>
        /// Used to determine where the data for row will be stored.
        /// </summary>
        public enum QhfyPeriodCollectionType
        {
            /// <summary>
            /// Extract the QFY for statements that exist in LWQ. Statements that do not exist in LWQ (DMAs) will be empty in the QFY.
            /// </summary>
            QhfyAllStatementsEmptyInQ,

            /// <summary>
            /// Extract the QFY for only the balance sheet and cash flow statement worksheets (which exist in LWQ). DMAs will be empty in the QFY.
            /// </summary>
            // ReSharper disable once InconsistentNaming
            QhfyBsCfsEmptyInQ
        }

        /// <summary>
        /// Name of the row.  May be set to empty string if the row name should not be
        /// programmatically modified.
        /// </summary>
        public string RowName { get; set; }

        /// <summary>
        /// Description of the row.  Combined with Excel formula/value to create user readable
        /// template of what is in each row.
        /// </summary>
        public string TitleCellDescription { get; set; }

        /// <summary>
        /// Excel formula/value used to create user readable template of what is in each row.
        /// Combined with description.
        /// </summary>
        public string TitleCellFormula { get; set; }

        /// <summary>
        /// Standard worksheet row working range formulas in relational form categorized by QFY period collection (LWQ-1, LWQ-1, LWQ+1... etc)
        /// </summary>
        public Dictionary<PeriodCollection, string> QfyRelationalFormulasByPeriodCollection { get; set; }

        /// <summary>
        /// Standard worksheet row working range formulas in relational form categorized by HFY period collection (LHH-2, LHH-1, LHH+1... etc)
        /// </summary>
        public Dictionary<PeriodCollection, string> HfyRelationalFormulasByPeriodCollection { get; set; }

        /// <summary>
        /// Standard worksheet row default working range formulas in relational form categorized by QHFY period collection (LWQ-2, LHH-2, LWQ-1... etc)
        /// </summary>
        public Dictionary<PeriodCollection, string> DefaultQhfyRelationalFormulasByPeriodCollection { get; set; }

        /// <summary>
        /// Standard worksheet row working range formulas (LWQ-2, LHH-2, LWQ-1... etc) in relational where the last historical quarter will be empty for DMA statements.
        /// See StandardRowDefinition.QhfyPeriodCollectionType.
        /// </summary>
        public Dictionary<PeriodCollection, string> QhfyAllStatementsEmptyInQRelationalFormulasByPeriodCollection { get; set; }

        /// <summary>
        /// Standard worksheet row working range formulas (LWQ-2, LHH-2, LWQ-1... etc) in relational where the last historical quarter will be empty for balance sheet and cash flow statements.
        /// See StandardRowDefinition.QhfyPeriodCollectionType.
        /// </summary>
        public Dictionary<PeriodCollection, string> QhfyBsCfsEmptyInQRelationalFormulasByPeriodCollection { get; set; }


        /// <summary>
        /// Parameterless Constructor for Serialization flexibility
        /// </summary>
        public StandardRowDefinition()
        {
            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowName">Name of row</param>
        /// <param name="titleCell">Title of row</param>
        /// <param name="relationalFormulasByPeriodCollection">Standard worksheet row working range formulas in relational form where keys are PeriodCollections and values are relational formulas</param>
        /// <param name="periodLayout">Defines periods in this row's working range</param>
        /// <param name="qhfyPeriodCollectionType">Optional parameter to only set row to either balance sheet or cash flow standard worksheets. See StandardRowDefinition.QhfyPeriodCollectionType</param>
        public StandardRowDefinition(string rowName, IRange titleCell, Dictionary<PeriodCollection, string> relationalFormulasByPeriodCollection, PeriodLayout periodLayout,
            QhfyPeriodCollectionType qhfyPeriodCollectionType)
        {
            RowName = rowName;
            // Description and formula are read once as text; a null value or formula stays null.
            TitleCellDescription = titleCell.Value?.ToString();
            TitleCellFormula = titleCell.Formula?.ToString();
            // Only the dictionary that matches the layout is set, and the others stay null. Any
            // layout outside these three leaves all of them null.
            if (periodLayout == PeriodLayout.Qfy)
            {
                // Stores the caller's dictionary reference, so later changes to that dictionary
                // show here.
                QfyRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;
            }
            else if (periodLayout == PeriodLayout.Hfy)
            {
                HfyRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;
            }
            else if (periodLayout == PeriodLayout.QHfy)
            {
                // The collection type is read only for the QHfy layout and is ignored for Qfy and
                // Hfy. DefaultQhfyRelationalFormulasByPeriodCollection is never set by this
                // constructor.
                if (qhfyPeriodCollectionType == QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ)
                {
                    QhfyAllStatementsEmptyInQRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;
                }
                else if(qhfyPeriodCollectionType == QhfyPeriodCollectionType.QhfyBsCfsEmptyInQ)
                {
                    QhfyBsCfsEmptyInQRelationalFormulasByPeriodCollection = relationalFormulasByPeriodCollection;
                }
            }
        }
    }
}
