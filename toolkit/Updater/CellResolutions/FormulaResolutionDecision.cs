/*
 * Carries the outcome of converting one formula: an optional comment for the target cell, and
 * either a formula to write or a request to clear the cell. FormulaResolution reads it right after
 * FormulaResolutionDecisionGen creates it.
 */
using QuavaNix.RelationalTranslating.Constructs;
using ToolkitUtilities;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;


using Updater.Utilities;
using XlInterface;

namespace Updater.CellResolutions
{
    public struct FormulaResolutionDecision
    {
        public CellComment CellComment { get;  }
        public bool ClearContents { get;  }
        public string ConvertedFormula { get; }

        public FormulaResolutionDecision(CellComment cellComment, string convertedFormula)
        {
            // When comments are disabled, a placeholder comment replaces the given one, so the
            // caller's non-null check still passes it to HighlightAndComment.
            CellComment = CellCommentSetting.IsDisabled ? new CellComment(null, 2.5, false) : cellComment;
            ConvertedFormula = convertedFormula;
            ClearContents = false;
        }

        public FormulaResolutionDecision(string convertedFormula)
        {
            ConvertedFormula = convertedFormula;
            ClearContents = false;
            CellComment = null;
        }

        public FormulaResolutionDecision(CellComment cellComment, bool clearContents)
        {
            ClearContents = clearContents;
            CellComment = CellCommentSetting.IsDisabled ? new CellComment(null, 2.5, false) : cellComment;
            ConvertedFormula = null;
        }
    }
}
