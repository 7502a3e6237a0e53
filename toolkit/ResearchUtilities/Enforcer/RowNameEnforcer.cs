/*
 * Makes a worksheet's named rows sit on the rows whose column A text identifies them, adding,
 * moving or deleting workbook names and gathering the outcome in one OpResult. Run treats the
 * section header name first, searching the whole Model or Summary Page sheet. It then treats each
 * sub-row name, searching only inside that header's section. Every name passes through the same
 * two steps: Examine picks a conclusion from whether the name exists and how many rows match, and
 * Enforce acts on it. Ambiguous matches produce errors instead of changes, and deletions do
 * nothing while banDeleteRowNameOperation is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.Enforcer.YmlFileConstructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.Operations.Constructs;
using ResearchUtilities.StandardWorksheetRows;
using XlInterface;

namespace ResearchUtilities.Enforcer;

public class RowNameEnforcer
{
    private LanvoraWorkbook lanvoraWorkbook;
    
    public StandardWorksheet standardWorksheet { get; }
    
    private string headerName;
    
    /// <summary>
    /// Column A texts that identify the header row; they are compared without regard to case.
    /// </summary>
    private HashSet<string> expectedHeaderColAs;
    
    /// <summary>
    /// Maps each sub-row name to the column A texts, or =INDEX(...,0,COLUMN()) formulas, that
    /// identify its row. When this is null, only the header name is enforced.
    /// </summary>
    private Dictionary<string, HashSet<string>> subRowNames;

    private IWorkbook workbook;
    
    /// <summary>
    /// Holds the header name followed by every sub-row name. It is read only when the target
    /// worksheet does not exist.
    /// </summary>
    private List<string> allRowNames;

    /// <summary>
    /// Defaults to true in the constructor, which turns every DeleteName call into a no-op.
    /// </summary>
    private bool banDeleteRowNameOperation;
    
    /// <summary>
    /// Titles for the errors that Enforce records on the two ambiguous conclusions; they are public
    /// so callers can recognise these errors.
    /// </summary>
    public const string RowNameExistButMultiplePotentialRowsErrorTitle = "Row Name Enforcer Error: row name exists, but there are multiple potential rows";
    public const string RowNameMissingButMultiplePotentialRowsErrorTitle = "Row Name Enforcer Error: row name is missing, but there are multiple potential rows";

    public RowNameEnforcer(LanvoraWorkbook lanvoraWorkbook, string headerName, HashSet<string> expectedHeaderColAs, Dictionary<string, HashSet<string>> subRowNames = null, bool banDeleteRowNameOperation = true)
    {
        this.lanvoraWorkbook = lanvoraWorkbook;
        this.workbook = lanvoraWorkbook.Workbook;
        this.headerName = headerName;
        this.expectedHeaderColAs = expectedHeaderColAs;
        this.subRowNames = subRowNames;
        this.allRowNames = new List<string> { headerName };
        if (subRowNames != null)
        {
            this.allRowNames.AddRange(subRowNames.Keys);
        }
        this.banDeleteRowNameOperation = banDeleteRowNameOperation;

        string sectionNamePrefix = headerName.Substring(0, 3); // e.g. MO_SPREADSHEET_PROPERTIES = MO_
        // The first three characters alone choose the worksheet. Any prefix other than MO_ or SP_
        // throws, and a headerName shorter than three characters already throws inside Substring.
        switch (sectionNamePrefix)
        {
            case "MO_":
                standardWorksheet = lanvoraWorkbook.Model;
                break;
            case "SP_":
                standardWorksheet = lanvoraWorkbook.SummaryPage;
                break;
            default:
                throw new Exception("Row Name Enforcer does not support worksheets other than Model and Summary Page");
        }
    }

    public OpResult Run()
    {
        OpResult overallResult = new OpResult();

        #region If worksheet does not exist, delete all names and exit

        // With the sheet gone no row can carry a name, so every name in allRowNames that still
        // exists is passed to DeleteName.
        if (!ExpectedWorksheetExist())
        {
            foreach (string name in GetAllNamesToDeleteWhenWorksheetIsMissing())
            {
                overallResult.AddOpResult(DeleteName(lanvoraWorkbook, name));
            }
            overallResult.SetOperationComplete();
            return overallResult;
        }

        #endregion
        
        #region Process header row name (i.e. the section header row)
        // Header candidates come from the whole working range of the sheet, not from a section.
        List<IRange> potentialRowsOnThisWorksheet = FindRowsInAWorksheetThatCanApplyHeaderName();
        RowNameEnforcerExamineConclusion examineConclusion = Examine(headerName, workbook.CheckNameExists(headerName), potentialRowsOnThisWorksheet);
        overallResult.AddOpResult(Enforce(examineConclusion, headerName, potentialRowsOnThisWorksheet));

        // Stopping here on ambiguity keeps sub-rows from being matched against a section whose
        // header may be wrong.
        if (ExamineResultIsInconclusive(examineConclusion) || subRowNames == null)
        {
            overallResult.SetOperationComplete();
            return overallResult;
        }
        #endregion

        #region If header name is not applied in the workbook, delete all names and exit
        // This is checked after the header step, so a name Enforce has just added counts as
        // present. The name is absent when no header row matched, or when it was deleted with the
        // ban off. In that case no section exists, so the sub-row names are removed.
        if (!workbook.CheckNameExists(headerName))
        {
            foreach (string name in subRowNames.Select(kvp => kvp.Key))
            {
                overallResult.AddOpResult(DeleteName(lanvoraWorkbook, name));
            }
            overallResult.SetOperationComplete();
            return overallResult;
        }

        #endregion

        #region Process all non-header rows

        // Sub-row candidates are searched only among the rows RangeTools returns for this header's
        // section, so the same column A text elsewhere on the sheet does not count.
        List<IRange> rowsInCurrentSection = RangeTools.GetRowsInSection(headerName, lanvoraWorkbook).EnumerableRows.ToList();

        // Each sub-row name is examined and enforced on its own. An ambiguous sub-row adds an
        // error but does not stop the remaining names.
        foreach (KeyValuePair<string, HashSet<string>> subRowName in subRowNames)
        {
            string nonHeaderName = subRowName.Key;
            HashSet<string> expectedColAs = subRowName.Value;
            potentialRowsOnThisWorksheet = FindRowsInASectionThatCanApplyRowName(rowsInCurrentSection, expectedColAs);
            examineConclusion = Examine(nonHeaderName, workbook.CheckNameExists(nonHeaderName), potentialRowsOnThisWorksheet);
            overallResult.AddOpResult(Enforce(examineConclusion, nonHeaderName, potentialRowsOnThisWorksheet));
        }

        #endregion

        overallResult.SetOperationComplete();
        return overallResult;
    }
    
    /// <summary>
    /// Find rows in a worksheet that can apply a header name.
    /// </summary>
    /// <returns></returns>
    public List<IRange> FindRowsInAWorksheetThatCanApplyHeaderName()
    {
        // Expected texts are lower-cased once so the per-row check compares case-insensitively.
        List<string> lowerCaseExpectedHeaderColAs = expectedHeaderColAs.Select(description => description.ToLowerInvariant()).ToList();
        // A row qualifies only if SectionHeaderRow accepts it as a header row and its column A
        // text matches. A row whose column A description is null never matches. Matches are
        // widened to the entire row.
        List<IRange> potentialSectionHeaderRows = standardWorksheet.GetEntireWorkingRange()
            .EnumerableRows.Where(r => SectionHeaderRow.IsSectionHeaderRow(r, standardWorksheet) && lowerCaseExpectedHeaderColAs.Contains(r.GetColADescription()?.ToLowerInvariant())).Select(r => r.EntireRow)
            .ToList();

        return potentialSectionHeaderRows;
    }

    /// <summary>
    /// Find rows within a section that can apply a row name.
    /// </summary>
    /// <param name="subRows"></param>
    /// <param name="expectedColAs"></param>
    /// <returns></returns>
    public List<IRange> FindRowsInASectionThatCanApplyRowName(List<IRange> subRows, HashSet<string> expectedColAs)
    {
        HashSet<string> expectedColADescriptions = new HashSet<string>();
        // Entries starting with "=" are INDEX formulas. The matching text is the column A
        // description of the named range inside the formula, not the formula itself. For example,
        // '=INDEX(TOOL_ROW_DIRECT_BUILD_UP_START_QTR_LABELS,0,COLUMN())' is stripped to
        // TOOL_ROW_DIRECT_BUILD_UP_START_QTR_LABELS, and that range's column A text is used. The
        // stripping is plain text replacement, so only that exact formula shape yields a clean
        // range name.
        foreach (string expectedColA in expectedColAs)
        {
            if (expectedColA.StartsWith("="))
            {
                // hardcoded expression like '=INDEX(TOOL_ROW_DIRECT_BUILD_UP_START_QTR_LABELS,0,COLUMN())'
                string indexRangeName = expectedColA.Replace("=INDEX(", "").Replace(",0,COLUMN())", "");
                string referencedColADescription = workbook.GetRangeByName(indexRangeName)?.GetColADescription();

                // If the referenced range is missing or has no column A text, the formula
                // contributes nothing, and a name whose only entries are such formulas finds no
                // candidates.
                if (referencedColADescription != null) expectedColADescriptions.Add(referencedColADescription?.ToLowerInvariant());
            }
            else
            {
                expectedColADescriptions.Add(expectedColA.ToLowerInvariant());
            }
        }

        // Matching is case-insensitive against each row's column A text. Matches are widened to
        // the entire row.
        List<IRange> potentialRows = subRows.Where(r => expectedColADescriptions.Select(description => description.ToLowerInvariant()).Contains(r.GetColADescription()?.ToLowerInvariant()))
            .Select(r => r.EntireRow)
            .ToList();
        return potentialRows;
    }

    /// <summary>
    /// Name present: zero candidates gives delete, more than one gives an error, and exactly one
    /// gives no action or misplaced. The single case depends on whether the named range's column A
    /// text equals the candidate's, ignoring case; the comparison is by text, not by row position.
    /// Name absent: zero gives no action, one gives add, and more than one gives an error. Example:
    /// name absent with two rows reading "Revenue" gives
    /// RaiseErrorNameAbsentWithMultipleCandidateRows.
    /// </summary>
    public RowNameEnforcerExamineConclusion Examine(string rowName, bool rowNameExist, List<IRange> potentialRows)
    {
        if (rowNameExist)
        {
            return potentialRows.Count switch
            {
                < 1 => RowNameEnforcerExamineConclusion.RowNameShouldBeDeleted,
                1 => (string.Equals(workbook.GetRangeByName(rowName).GetColADescription(), potentialRows.Single().GetColADescription(), StringComparison.InvariantCultureIgnoreCase))
                    ? RowNameEnforcerExamineConclusion.NoActionNeeded
                    : RowNameEnforcerExamineConclusion.RowNameIsMisplaced,
                _ => RowNameEnforcerExamineConclusion.RaiseErrorNamePresentWithMultipleCandidateRows
            };
        }

        return potentialRows.Count switch
        {
            < 1 => RowNameEnforcerExamineConclusion.NoActionNeeded,
            1 => RowNameEnforcerExamineConclusion.RowNameShouldBeAdded,
            _ => RowNameEnforcerExamineConclusion.RaiseErrorNameAbsentWithMultipleCandidateRows
        };
    }

    /// <summary>
    /// Every branch records its error or change, then jumps to NoActionNeeded, so the result is
    /// always marked complete before returning. The error branches change no names. Single() cannot
    /// fail here, because Examine yields the add and misplaced conclusions only when there is
    /// exactly one candidate.
    /// </summary>
    private OpResult Enforce(RowNameEnforcerExamineConclusion examineConclusion, string rowName, List<IRange> candidateRows)
    {
        OpResult opResult = new OpResult();

        switch (examineConclusion)
        {
            case RowNameEnforcerExamineConclusion.RaiseErrorNamePresentWithMultipleCandidateRows:
                IRange rowRange = workbook.GetRangeByName(rowName);
                opResult.Errors.Add(new Error(RowNameExistButMultiplePotentialRowsErrorTitle, CreateErrorMessageForNameExistButMultiplePotentialRowsExist(rowName, rowRange, candidateRows), false));
                goto case RowNameEnforcerExamineConclusion.NoActionNeeded;
            case RowNameEnforcerExamineConclusion.RaiseErrorNameAbsentWithMultipleCandidateRows:
                opResult.Errors.Add(new Error(RowNameMissingButMultiplePotentialRowsErrorTitle, CreateErrorMessageForNameMissingButMultiplePotentialRowsExist(rowName, candidateRows), false));
                goto case RowNameEnforcerExamineConclusion.NoActionNeeded;
            case RowNameEnforcerExamineConclusion.RowNameShouldBeDeleted:
                opResult.AddOpResult(DeleteName(lanvoraWorkbook, rowName));
                goto case RowNameEnforcerExamineConclusion.NoActionNeeded;
            case RowNameEnforcerExamineConclusion.RowNameShouldBeAdded:
                opResult.AddOpResult(AddName(lanvoraWorkbook, rowName, candidateRows.Single()));
                goto case RowNameEnforcerExamineConclusion.NoActionNeeded;
            case RowNameEnforcerExamineConclusion.RowNameIsMisplaced:
                opResult.AddOpResult(CorrectMisplacedName(lanvoraWorkbook, rowName, candidateRows.Single()));
                goto case RowNameEnforcerExamineConclusion.NoActionNeeded;
            case RowNameEnforcerExamineConclusion.NoActionNeeded:
                opResult.SetOperationComplete();
                return opResult;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Applies the name to the given row through the workbook and records an info entry for the
    /// result.
    /// </summary>
    public OpResult AddName(LanvoraWorkbook lanvoraWb, string name, IRange row)
    {
        OpResult opResult = new OpResult();
        lanvoraWb.Workbook.AddName(name, row, useRowColumnNameFormat: true);
        opResult.AddInfo(new Info("Add Name", $"{name} is added"));
        opResult.SetOperationComplete();
        return opResult;
    }

    /// <summary>
    /// The old column A text is read before AddName points the name at the new row, so the message
    /// can report both the new and the previous row.
    /// </summary>
    public OpResult CorrectMisplacedName(LanvoraWorkbook lanvoraWb, string name, IRange row)
    {
        string originalColADescription = workbook.GetRangeByName(name).GetColADescription();
        OpResult opResult = new OpResult();
        lanvoraWb.Workbook.AddName(name, row, useRowColumnNameFormat: true);
        opResult.AddInfo(new Info("Correct Misplaced Name", $"{name} is applied to {row.GetColADescription()}. Originally, it was applied to {originalColADescription}"));
        opResult.SetOperationComplete();
        return opResult;
    }

    /// <summary>
    /// While the ban is on, this returns a success result carrying no info and leaves the name in
    /// the workbook.
    /// </summary>
    public OpResult DeleteName(LanvoraWorkbook lanvoraWb, string name)
    {
        // name deletion is very rare, so we ban it for temporarily for now
        if (banDeleteRowNameOperation)
        {
            return new OpResult(success: true);
        }

        OpResult opResult = new OpResult();
        lanvoraWb.Workbook.RemoveNames(name);
        opResult.AddInfo(new Info("Delete Name", $"{name} is deleted"));
        opResult.SetOperationComplete();
        return opResult;
    }

    public bool ExpectedWorksheetExist()
    {
        return workbook.CheckWorksheetExists(standardWorksheet.Name);
    }

    /// <summary>
    /// Evaluated lazily, so existence is checked for each name while Run iterates, not when this is
    /// called.
    /// </summary>
    public IEnumerable<string> GetAllNamesToDeleteWhenWorksheetIsMissing()
    {
        return allRowNames.Where(n => workbook.CheckNameExists(n));
    }

    /// <summary>
    /// Only the two multiple-candidate conclusions count as inconclusive; every other conclusion
    /// lets Run continue.
    /// </summary>
    public bool ExamineResultIsInconclusive(RowNameEnforcerExamineConclusion examineConclusion)
    {
        return examineConclusion == RowNameEnforcerExamineConclusion.RaiseErrorNamePresentWithMultipleCandidateRows
               || examineConclusion == RowNameEnforcerExamineConclusion.RaiseErrorNameAbsentWithMultipleCandidateRows;
    }

    /// <summary>
    /// The row the name already covers is left out of the candidate list by comparing row numbers,
    /// so the message shows only the alternatives.
    /// </summary>
    public static string CreateErrorMessageForNameExistButMultiplePotentialRowsExist(string rowName, IRange rowRange, IEnumerable<IRange> candidateRows)
    {
        return $"Row name \"{rowName}\" is currently applied to " + $"{rowRange.FormatRowToRowAndColAPairString()}, but there are other rows to which the row name could be applied:\n"
                                                                  + $"{candidateRows.Where(r => r.Row != rowRange.Row).FormatListOfRowToRowAndColAPairsString()}\nREAS is unable to determine whether the row name is applied correctly."; 
    }
    
    public static string CreateErrorMessageForNameMissingButMultiplePotentialRowsExist(string rowName, IEnumerable<IRange> candidateRows)
    {
        return $"Row name \"{rowName}\" is not present in the workbook, but there are rows to which the name can be applied:\n" +
               $"{candidateRows.FormatListOfRowToRowAndColAPairsString()}\nREAS is not able to determine to which row the name should be applied.";
    }
}
