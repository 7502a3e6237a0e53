/*
 * Adapts an Excel interop range to the IRange interface by forwarding nearly every property and
 * action to the COM object held in Self. Returned ranges, fonts, interiors, worksheets and
 * comments get fresh wrappers on each access; only Borders is cached. COM failures become null
 * results for lookups such as dependents, precedents, names and special cells, domain exceptions
 * for rejected writes, or are swallowed for detail and ungroup changes. Precedents are found
 * either through Excel's own tracing or by parsing formula text with AddressParser, which keeps
 * only references into the current workbook and de-duplicates them by address.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using XlInterface;
using Exceptions = XlInterface.Exceptions;

namespace Interop
{
    /// <summary>
    /// Members read Self on demand, so the wrapper reflects the workbook's current state; Self may
    /// be null, which IsNull reports and which GetCells, Union and Intersection check before
    /// touching it.
    /// </summary>
    public class Range : IRange<Microsoft.Office.Interop.Excel.Range>
    {
        /// <summary>
        /// Lazily built wrapper over Self.Borders, shared by Borders, RemoveAllBorders,
        /// RemoveBorders, ApplyBorders(IRange) and DuplicateBorderProperties; the ApplyBorder
        /// overloads build their own Borders wrapper on each call instead.
        /// </summary>
        private Borders borders;
        #region Properties
        public virtual IBorders Borders
        {
            get
            {
                // Built only on first access, so a range that never touches borders makes no extra
                // COM call; later calls return the same instance.
                if (this.borders == null)
                {
                    this.borders = new Borders(this.Self.Borders);
                }

                return this.borders;
            }
        }

        /// <summary>
        /// Stores the interop range as given; a null range is accepted and leaves IsNull true.
        /// </summary>
        public Range(Microsoft.Office.Interop.Excel.Range range)
        {
            this.Self = range;
        }

        public virtual Microsoft.Office.Interop.Excel.Range Self { get; }

        /// <summary>
        /// Reached through Worksheet and Workbook, each of which builds a new wrapper, so every
        /// read costs several COM calls.
        /// </summary>
        public virtual IApplication Application
        {
            get { return this.Workbook.Application; }
        }

        public virtual int Column
        {
            get { return this.Self.Column; }
        }

        /// <summary>
        /// Exposes Excel's outline level shifted down by one, so an ungrouped column (Excel level
        /// 1) reads as 0 and a column inside one group (level 2) reads as 1; the setter adds the
        /// one back. Only a single-column range is accepted: otherwise the getter throws
        /// ArgumentException and the setter NotImplementedException.
        /// </summary>
        public int ColumnOutlineLevel
        {
            get
            {
                if (this.ColumnsCount == 1)
                {
                    return (int)this.Self.EntireColumn.OutlineLevel - 1;
                }
                throw new ArgumentException("Select one column to get its outline level");
            }
            set
            {
                if (this.ColumnsCount == 1)
                {
                    this.Self.EntireColumn.OutlineLevel = value + 1;
                }
                else
                {
                    throw new NotImplementedException("Not implemented for multiple columns");
                }
            }
        }

        public virtual IRange Columns
        {
            get { return new Range(this.Self.Columns); }
        }

        /// <summary>
        /// The formula Column + count - 1 gives the last column in EnumerableColumns,
        /// EntireUsedColumn, ChangeRows and Sort; for B2:D5 that is 2 + 3 - 1 = 4, column D.
        /// </summary>
        public virtual int ColumnsCount
        {
            get { return this.Self.Columns.Count; }
        }

        /// <summary>
        /// Builds a fresh FormatConditions wrapper and is true when it holds at least one
        /// condition.
        /// </summary>
        public bool HasFormatConditions
        {
            get { return this.FormatConditions.Count() > 0; }
        }

        /// <summary>
        /// Lazily yields one full-height slice per column, each running from Row to Row + RowsCount
        /// - 1; for B2:D5 it yields B2:B5, C2:C5 and D2:D5. Each slice is looked up through
        /// Worksheet.GetRange, so the results are new wrappers, not views of this one.
        /// </summary>
        public virtual IEnumerable<IRange> EnumerableColumns
        {
            get
            {
                for (int columnIndex = this.Column; columnIndex < this.Column + this.ColumnsCount; columnIndex++)
                {
                    yield return Worksheet.GetRange(this.Row, columnIndex, this.Row + this.RowsCount - 1,
                        columnIndex);
                }
            }
        }
        #endregion

        #region Comments
        /// <summary>
        /// Returns null when the cell has no comment; otherwise wraps the COM comment together with
        /// a second wrapper over the same Self.
        /// </summary>
        public IComment Comment
        {
            get
            {
                if (this.Self.Comment != null)
                {
                    return new Comment(this.Self.Comment, new Range(this.Self));
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike Comment, this always constructs a wrapper and passes Self.Comment through even
        /// when it is null; the CommentShape members below go through this property.
        /// </summary>
        public virtual Comment InteropComment
        {
            get
            {
                return new Comment(this.Self.Comment, new Range(this.Self));
            }
        }

        public virtual Shape CommentShape
        {
            get { return this.InteropComment?.Shape; }
        }

        /// <summary>
        /// The getter reports 0 when no shape is reachable. The setter writes only when the shape
        /// currently reports a height, so on a range without a comment the assignment is silently
        /// dropped. CommentShapeHeightPt behaves identically.
        /// </summary>
        public virtual double CommentShapeHeight
        {
            get { return this.CommentShape?.Height ?? 0; }
            set
            {
                if (this.CommentShape?.Height != null)
                {
                    this.CommentShape.Height = value;
                }
            }
        }

        /// <summary>
        /// Converts points to centimetres by dividing by the application's point count for 1 cm
        /// (about 28.35), so a 56.7 pt shape reads as 2; the setter converts the other way through
        /// CentimetersToPoints.
        /// </summary>
        public virtual double CommentShapeHeightCm
        {
            get { return (this.CommentShape?.Height ?? 0) / this.Self.Application.CentimetersToPoints(1); }
            set
            {
                if (this.CommentShape?.Height != null)
                {
                    this.CommentShape.Height = this.Self.Application.CentimetersToPoints(value);
                }
            }
        }
        public virtual double CommentShapeHeightPt
        {
            get { return this.CommentShape?.Height ?? 0; }
            set
            {
                if (this.CommentShape?.Height != null)
                {
                    this.CommentShape.Height = value;
                }
            }
        }

        /// <summary>
        /// Left and Top are positions in points; with no shape they read as 0 and writes are
        /// ignored, under the same guard as the height members.
        /// </summary>
        public virtual double CommentShapeLeft
        {
            get { return this.CommentShape?.Left ?? 0; }
            set
            {
                if (this.CommentShape?.Left != null)
                {
                    this.CommentShape.Left = value;
                }
            }
        }

        public virtual double CommentShapeTop
        {
            get { return this.CommentShape?.Top ?? 0; }
            set
            {
                if (this.CommentShape?.Top != null)
                {
                    this.CommentShape.Top = value;
                }
            }
        }

        public virtual double CommentShapeWidth
        {
            get { return this.CommentShape?.Width ?? 0; }
            set
            {
                if (this.CommentShape?.Width != null)
                {
                    this.CommentShape.Width = value;
                }
            }
        }
        /// <summary>
        /// Same conversion as CommentShapeHeightCm, applied to width: setting 3 cm writes about 85
        /// pt.
        /// </summary>
        public virtual double CommentShapeWidthCm
        {
            get { return (this.CommentShape?.Width ?? 0) / this.Self.Application.CentimetersToPoints(1); }
            set
            {
                if (this.CommentShape?.Width != null)
                {
                    this.CommentShape.Width = this.Self.Application.CentimetersToPoints(value);
                }
            }
        }
        public virtual double CommentShapeWidthPt
        {
            get { return this.CommentShape?.Width ?? 0; }
            set
            {
                if (this.CommentShape?.Width != null)
                {
                    this.CommentShape.Width = value;
                }
            }
        }

        /// <summary>
        /// With no shape the getter falls back to Placement 0, the enum's default value, and the
        /// setter is dropped.
        /// </summary>
        public Placement CommentShapePlacement
        {
            get { return this.CommentShape?.Placement ?? 0; }
            set
            {
                if (this.CommentShape?.Placement != null)
                {
                    this.CommentShape.Placement = value;
                }
            }
        }

        /// <summary>
        /// The getter is null when there is no shape; a null assignment is ignored, so the colour
        /// cannot be cleared through this property.
        /// </summary>
        public Color? CommentBackgroundColor
        {
            get { return CommentShape?.BackgroundColor; }
            set
            {
                if (this.CommentShape != null && value != null)
                {
                    this.CommentShape.BackgroundColor = value.Value;
                }
            }
        }

        /// <summary>
        /// Reads and writes go through the Comment wrapper, so setting text on a range without a
        /// comment does nothing; AddComment has to create the comment first.
        /// </summary>
        public virtual string CommentText
        {
            get { return this.Comment?.Text; }
            set
            {
                if (this.Comment != null)
                {
                    this.Comment.Text = value;
                }
            }
        }

        public string CommentHtmlNote
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reads false when there is no comment, and setting it on such a range has no effect.
        /// </summary>
        public bool CommentVisible
        {
            get { return this.Comment?.IsVisible ?? false; }
            set
            {
                if (this.Comment?.IsVisible != null)
                {
                    this.Comment.IsVisible = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Self.Count counts whatever items Self enumerates, so on a range obtained through Columns
        /// it counts columns, while CountCells counts cells through Self.Cells.
        /// </summary>
        public virtual int Count
        {
            get { return this.Self.Count; }
        }

        /// <summary>
        /// Used to detect the single-cell case in HasError and GetSpecialCells.
        /// </summary>
        public virtual int CountCells
        {
            get { return this.Self.Cells.Count; }
        }

        /// <summary>
        /// Excel's transitive dependents as one range, possibly with several areas; the
        /// COMException that Excel raises when there are none becomes null.
        /// </summary>
        public virtual IRange Dependents
        {
            get
            {
                try
                {
                    return (new Range(this.Self.Dependents));
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Null, not an empty sequence, when Dependents is null, so callers must check for null
        /// before enumerating.
        /// </summary>
        public IEnumerable<IRange> DependentCells
        {
            get { return Dependents?.GetCells(); }
        }

        /// <summary>
        /// Reads Excel's ShowDetail; a COMException is reported as null rather than as true or
        /// false.
        /// </summary>
        public virtual bool? DetailShown
        {
            get
            {
                try
                {
                    return this.Self.ShowDetail;
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// One-level dependents only; null on COMException, as with Dependents.
        /// </summary>
        public virtual IRange DirectDependents
        {
            get
            {
                try
                {
                    return (new Range(this.Self.DirectDependents));
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same null rule as DependentCells, over direct dependents only.
        /// </summary>
        public IEnumerable<IRange> DirectDependentCells
        {
            get { return DirectDependents?.GetCells(); }
        }

        /// <summary>
        /// One-level precedents as traced by Excel; null on COMException.
        /// </summary>
        public virtual IRange DirectPrecedents
        {
            get
            {
                try
                {
                    return (new Range(this.Self.DirectPrecedents));
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Lists direct precedents by parsing this range's formula text instead of asking Excel to
        /// trace them. Each accepted reference is expanded into cells, and each cell is yielded
        /// once, keyed by its sheet-qualified address: =A1+SUM(A1:A2) yields A1 and then A2.
        /// </summary>
        public virtual IEnumerable<IRange> DirectPrecedentsByString
        {
            get
            {
                List<string> seenPrecedents = new List<string>();
                // Matches an optional quote followed by the workbook name in square brackets, as
                // in '[Book1.xlsx] for a workbook named Book1.xlsx.
                var workbookFileNameRegex = new Regex(@"'?\[" + this.Workbook.Name + @"\]");

                // check for precedents in current formula
                foreach (var match in AddressParser.GetFullCellRangeReferences(Formula.ToString(), false))
                {
                    // verify that it's in the current workbook
                    string precedentString = match.Value;
                    // A reference with no workbook name belongs to this workbook; a reference
                    // naming another workbook is skipped entirely.
                    if (!AddressParser.HasWorkbookName(precedentString) || workbookFileNameRegex.IsMatch(precedentString))
                    {
                        foreach (var precedentRange in ResolveRangesFromPrecedentString(precedentString))
                        {
                            // The sheet-qualified form keeps A1 on different sheets apart in the
                            // seen list.
                            string address = precedentRange.GetAddress(includeWorksheetName: true);
                            if (!seenPrecedents.Contains(address))
                            {
                                seenPrecedents.Add(address);
                                yield return precedentRange;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes Excel's DirectPrecedents and clips each area to the used data range through
        /// IntersectionWithUsedDataRange. Areas that clip to nothing are dropped, and the remaining
        /// cells are yielded once each, as judged by RangeComparer. When Excel has no precedents to
        /// report, the sequence is simply empty.
        /// </summary>
        public IEnumerable<IRange> DirectPrecedentsSameSheetInUsedRange
        {
            get
            {
                IEnumerable<IRange> precedents;
                try
                {
                    // The query's source expression is evaluated immediately, so a COMException
                    // from DirectPrecedents is raised inside this try; only the per-area wrapping
                    // is deferred. The iterator body, including this try, runs on first
                    // enumeration.
                    precedents = (from Microsoft.Office.Interop.Excel.Range r in this.Self.DirectPrecedents.Areas select new Range(r));
                }
                catch (COMException)
                {
                    yield break;
                }

                // Areas are de-duplicated before expansion and cells again after it, because
                // overlapping clipped areas can contain the same cell.
                IEnumerable<IRange> intersectedPrecedents =
                    precedents.Select(r => r.IntersectionWithUsedDataRange(null)).Where(r => r != null)
                        .Distinct(RangeComparer.Instance);

                foreach (IRange precedent in intersectedPrecedents.SelectMany(r => r.GetCells()).Distinct(RangeComparer.Instance))
                {
                    yield return precedent;
                }
            }
        }

        public virtual IRange EntireColumn
        {
            get { return new Range(this.Self.EntireColumn); }
        }

        public virtual IRange EntireRow
        {
            get { return new Range(this.Self.EntireRow); }
        }

        /// <summary>
        /// Spans from row 1 down to the row of the worksheet's last cell, across this range's
        /// columns: C5:D6 on a sheet whose last cell is in row 40 gives C1:D40.
        /// </summary>
        public IRange EntireUsedColumn
        {
            get
            {
                return
                    this.Worksheet.GetRange(1, this.Column, this.Worksheet.GetLastCell().Row,
                        this.Column + this.ColumnsCount - 1);
            }
        }

        /// <summary>
        /// Row counterpart of EntireUsedColumn: B3:B4 with the last cell in column F gives A3:F4.
        /// </summary>
        public IRange EntireUsedRow
        {
            get
            {
                return
                    this.Worksheet.GetRange(this.Row, 1, this.Row + this.RowsCount - 1,
                        this.Worksheet.GetLastCell().Column);
            }
        }

        /// <summary>
        /// A new wrapper on each access; HasFormatConditions, DeleteFormatConditions and the
        /// AddFormatCondition methods each build their own.
        /// </summary>
        public virtual FormatConditions FormatConditions
        {
            get { return new FormatConditions(this.Self.FormatConditions); }
        }

        public virtual IRange MergeArea
        {
            get { return new Range(this.Self.MergeArea); }
        }

        /// <summary>
        /// Passed through unchanged as object; for a multi-cell range Excel can return an array
        /// rather than a string.
        /// </summary>
        public virtual object Formula
        {
            get { return this.Self.Formula; }
            set { this.Self.Formula = value; }
        }

        /// <summary>
        /// Every Font property below creates a new Font wrapper on each get or set.
        /// </summary>
        public virtual Font Font
        {
            get { return new Font(this.Self.Font); }
        }     

        public virtual bool FontBold
        {
            get { return this.Font.Bold; }
            set { this.Font.Bold = value; }
        }

        /// <summary>
        /// Reads DisplayFormat, which reflects formatting as shown, conditional formats included,
        /// and converts Excel's OLE colour integer with ColorTranslator.FromOle. There is no setter
        /// because the displayed formatting is derived.
        /// </summary>
        public Color DisplayFormatFontColor
        {
            get { return ColorTranslator.FromOle((int)this.Self.DisplayFormat.Font.Color); }
        }

        public bool FontItalic
        {
            get { return this.Font.Italic; }
            set { this.Font.Italic = value; }
        }

        public virtual bool FontUnderline
        {
            get { return this.Font.Underline; }
            set { this.Font.Underline = value; }
        }

        public virtual Color FontColor
        {
            get { return this.Font.Color; }
            set { this.Font.Color = value; }
        }

        public virtual double FontSize
        {
            get { return this.Font.Size; }
            set { this.Font.Size = value; }
        }

        /// <summary>
        /// A COMException on assignment, as raised for a style name Excel does not accept, is
        /// rethrown as InvalidFontStyleException carrying the rejected value.
        /// </summary>
        public virtual string FontStyle
        {
            get { return this.Font.Style; }
            set
            {
                try
                {
                    this.Font.Style = value;
                }
                catch (COMException)
                {
                    throw new Exceptions.InvalidFontStyleException(value);
                }
            }
        }

        /// <summary>
        /// True only for a wrapper created over null, such as the result of intersecting two ranges
        /// that do not overlap.
        /// </summary>
        public virtual bool IsNull
        {
            get { return this.Self == null; }
        }

        public virtual bool HasArray
        {
            get { return this.Self.HasArray; }
        }

        public virtual bool HasDynamicArray
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// For a single cell, error cells are looked up in a 2x2 block anchored at this cell, which
        /// has more than one cell, and the answer is whether any of them has this cell's address.
        /// If a COMException occurs, the worksheet's used range is searched instead. For larger
        /// ranges, any error constant or error formula cell makes this true.
        /// </summary>
        public virtual bool HasError
        {
            get
            {
                if (this.CountCells == 1)
                {
                    try
                    {
                        return this.Resize(2, 2).GetEnumerableErrorCells()
                            .Any(c => c.GetAddress() == this.GetAddress());
                    }
                    catch (COMException)
                    {
                        return this.Worksheet.UsedRange.GetEnumerableErrorCells()
                            .Any(c => c.GetAddress() == this.GetAddress());
                    }
                }

                return this.GetErrorCells() != null;
            }
        }

        public virtual bool HasFormula
        {
            get { return this.Self.HasFormula; }
        }

        public virtual bool Hidden
        {
            get { return this.Self.Hidden; }
        }

        /// <summary>
        /// Maps Excel's alignment onto the toolkit enum one to one; xlHAlignLeft and any value not
        /// listed fall to AlignLeft.
        /// </summary>
        public virtual XlHorizontalAlignment HorizontalAlignment
        {
            get
            {
                switch (this.Self.HorizontalAlignment)
                {
                    case XlHAlign.xlHAlignCenter:
                        return XlHorizontalAlignment.AlignCenter;
                    case XlHAlign.xlHAlignCenterAcrossSelection:
                        return XlHorizontalAlignment.AlignCenterAcrossSelection;
                    case XlHAlign.xlHAlignDistributed:
                        return XlHorizontalAlignment.AlignDistributed;
                    case XlHAlign.xlHAlignFill:
                        return XlHorizontalAlignment.AlignFill;
                    case XlHAlign.xlHAlignGeneral:
                        return XlHorizontalAlignment.AlignGeneral;
                    case XlHAlign.xlHAlignJustify:
                        return XlHorizontalAlignment.AlignJustify;
                    case XlHAlign.xlHAlignRight:
                        return XlHorizontalAlignment.AlignRight;
                    default:
                        return XlHorizontalAlignment.AlignLeft;
                }
            }
            // The reverse mapping: AlignLeft and any enum value not listed are written as
            // xlHAlignLeft.
            set
            {
                switch (value)
                {
                    case XlHorizontalAlignment.AlignCenter:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                        break;
                    case XlHorizontalAlignment.AlignCenterAcrossSelection:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignCenterAcrossSelection;
                        break;
                    case XlHorizontalAlignment.AlignDistributed:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignDistributed;
                        break;
                    case XlHorizontalAlignment.AlignFill:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignFill;
                        break;
                    case XlHorizontalAlignment.AlignGeneral:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
                        break;
                    case XlHorizontalAlignment.AlignJustify:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignJustify;
                        break;
                    case XlHorizontalAlignment.AlignRight:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignRight;
                        break;
                    default:
                        this.Self.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        break;
                }
            }
        }

        /// <summary>
        /// A new Interior wrapper on each access; InteriorColor, RemoveInteriorColor and
        /// IsInteriorColorNoFill go through it.
        /// </summary>
        public virtual Interior Interior
        {
            get { return new Interior(this.Self.Interior); }
        }

        public virtual Color InteriorColor
        {
            get { return this.Interior.Color; }
            set { this.Interior.Color = value; }
        }

        /// <summary>
        /// The displayed interior colour, conditional formatting included, converted from Excel's
        /// OLE integer.
        /// </summary>
        public Color DisplayFormatInteriorColor
        {
            get { return ColorTranslator.FromOle((int)this.Self.DisplayFormat.Interior.Color); }
        }

        /// <summary>
        /// A rejected level, for instance one outside Excel's allowed indent range, surfaces as
        /// InvalidIndentLevelException with the value as text.
        /// </summary>
        public virtual int IndentLevel
        {
            get { return this.Self.IndentLevel; }
            set
            {
                try
                {
                    this.Self.IndentLevel = value;
                }
                catch (COMException)
                {
                    throw new Exceptions.InvalidIndentLevelException(value.ToString());
                }
            }
        }

        public virtual double Left
        {
            get { return this.Self.Left; }
        }

        /// <summary>
        /// The getter wraps Self.Name with this workbook and returns null on a COMException, as
        /// when the range has no name. The setter assigns the name's Identifier and turns a
        /// COMException into NameNotAddedException.
        /// </summary>
        public virtual IName Name
        {
            get
            {
                try
                {
                    return new Name(this.Self.Name, this.Workbook);
                }
                catch (COMException)
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    this.Self.Name = value.Identifier;
                }
                catch (COMException)
                {
                    throw new Exceptions.NameNotAddedException(value.Identifier);
                }
            }
        }

        /// <summary>
        /// Unlike Previous, this lets COM errors propagate.
        /// </summary>
        public virtual IRange Next
        {
            get { return new Range(this.Self.Next); }
        }

        /// <summary>
        /// A zero-based view of Excel's row outline level, so Excel level 1 reads as 0. Setting 2
        /// writes level 3, and negative values throw ArgumentOutOfRangeException before Excel is
        /// touched. Unlike ColumnOutlineLevel, this does not reject multi-row ranges.
        /// </summary>
        public virtual int RowOutlineLevel
        {
            get
            {
                return (int) this.Self.EntireRow.OutlineLevel - 1;
            }
            set
            {
                if (value >= 0)
                {
                    this.Self.EntireRow.OutlineLevel = value + 1;
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Transitive precedents as traced by Excel; null on COMException.
        /// </summary>
        public virtual IRange Precedents
        {
            get
            {
                try
                {
                    return (new Range(this.Self.Precedents));
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The helper can return the same cell from different branches of its search, so results
        /// are filtered here by external address, which also names the workbook and sheet.
        /// </summary>
        public virtual IEnumerable<IRange> PrecedentsByString
        {
            get
            {
                // recursively get formulas of each cell
                // e.g. cell B2 references A1+A2
                // check A1's and A2's formulas while we're at it
                // only evaluating current workbook
                Regex workbookFileNameRegex = new Regex(@"'?\[" + this.Workbook.Name + @"\]");
                List<string> seenPrecedents = new List<string>();

                // A new seen list for each enumeration keeps separate calls independent, while the
                // helper shares that list across its recursion.
                foreach (var range in this.PrecedentsByStringRecursionHelper(new List<string>(), workbookFileNameRegex))
                {
                    string address = range.GetAddress(external: true);
                    if (!seenPrecedents.Contains(address))
                    {
                        seenPrecedents.Add(address);
                        yield return range;
                    }
                }
            }
        }

        /// <summary>
        /// Walks this cell's formula references depth-first and shares seenPrecedents across the
        /// recursive calls. The list holds two kinds of key. A cell's sheet-qualified address is
        /// added before the walk recurses into that cell, so cycles end. Sheet name|reference text
        /// is added before a reference's cells are yielded, so each reference is emitted once.
        /// Because recursion comes first, deeper precedents appear before direct ones: with C1 = B1
        /// and B1 = A1, the walk from C1 yields A1 and then B1.
        /// </summary>
        public virtual IEnumerable<IRange> PrecedentsByStringRecursionHelper(List<string> seenPrecedents, Regex workbookFileNameRegex)
        {
            // check for precedents in current formula
            foreach (var match in AddressParser.GetFullCellRangeReferences(this.Formula.ToString(), false))
            {
                // verify that it's in the current workbook
                var precedentString = match.Value;
                // Only references without a workbook name, or naming this workbook, are followed.
                if (!AddressParser.HasWorkbookName(precedentString) || workbookFileNameRegex.IsMatch(precedentString))
                {
                    // Strips any sheet prefix from precedentString in place and returns the sheet
                    // to resolve it on, so the GetRange calls below receive a bare address.
                    IWorksheet precedentWorksheet = this.GetWorksheetForCellPrecedent(ref precedentString);
                    foreach (Range cell in precedentWorksheet.GetRange(precedentString).GetCells())
                    {
                        // recursively go find precedents still
                        string address = cell.GetAddress(includeWorksheetName: true);
                        // With A1 = B1 and B1 = A1, this check stops the walk the second time B1
                        // is reached instead of recursing forever.
                        if (!seenPrecedents.Contains(address))
                        {
                            seenPrecedents.Add(address);
                            foreach (Range childCell in cell.PrecedentsByStringRecursionHelper(seenPrecedents, workbookFileNameRegex))
                            {
                                yield return childCell;
                            }
                        }
                    }
                    // This key compares reference text, not cells, so A1:A2 and A1 on the same
                    // sheet are both emitted here; the caller's filter removes the repeated A1.
                    if (!seenPrecedents.Contains(precedentWorksheet.Name + "|" + precedentString))
                    {
                        seenPrecedents.Add(precedentWorksheet.Name + "|" + precedentString);
                        foreach (var resolvedCell in precedentWorksheet.GetRange(precedentString).GetCells())
                        {
                            yield return resolvedCell;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null on COMException instead of propagating it, unlike Next.
        /// </summary>
        public virtual IRange Previous
        {
            get
            {
                try
                {
                    return (new Range(this.Self.Previous));
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        public virtual int Row
        {
            get { return this.Self.Row; }
        }

        public virtual IRange Rows
        {
            get { return new Range(this.Self.Rows); }
        }

        public virtual int RowsCount
        {
            get { return this.Self.Rows.Count; }
        }

        /// <summary>
        /// Lazily yields one full-width slice per row: B2:D4 gives B2:D2, B3:D3 and B4:D4.
        /// </summary>
        public virtual IEnumerable<IRange> EnumerableRows
        {
            get
            {
                for (int rowIndex = this.Row; rowIndex < this.Row + this.RowsCount; rowIndex++)
                {
                    yield return Worksheet.GetRange(rowIndex, this.Column, rowIndex,
                        this.Column + this.ColumnsCount - 1);
                }
            }
        }

        public virtual double Top
        {
            get { return this.Self.Top; }
        }

        /// <summary>
        /// Uses Value2, which returns dates and currency as plain doubles. A COMException on read
        /// becomes null, while writes are not guarded.
        /// </summary>
        public virtual object Value
        {
            get
            {
                try
                {
                    return this.Self.Value2;
                }
                catch (COMException)
                {
                    return null;
                }
            }
            set { this.Self.Value2 = value; }
        }

        /// <summary>
        /// Uses Value instead, so Excel returns DateTime and decimal for date- and
        /// currency-formatted cells; the same null-on-error rule applies to reads.
        /// </summary>
        public virtual object ValueInCurrencyOrDateFormat
        {
            get
            {
                try
                {
                    return this.Self.Value;
                }
                catch (COMException)
                {
                    return null;
                }
            }
            set { this.Self.Value = value; }
        }

        public virtual IWorkbook Workbook
        {
            get { return this.Worksheet.Workbook; }
        }

        /// <summary>
        /// A new Worksheet wrapper on each access; Workbook and Application are reached through it.
        /// </summary>
        public virtual IWorksheet Worksheet
        {
            get { return new Worksheet(this.Self.Worksheet); }
        }

        /// <summary>
        /// A null from Excel is reported as 0; the setter passes the value through unchanged.
        /// </summary>
        public virtual double RowHeight
        {
            get { return this.Self.RowHeight ?? 0; }
            set { this.Self.RowHeight = value; }
        }

        /// <summary>
        /// Same null-to-0 rule, applied to column width.
        /// </summary>
        public virtual double ColumnWidth
        {
            get { return this.Self.ColumnWidth ?? 0; }
            set { this.Self.ColumnWidth = value; }
        }

        public virtual object NumberFormat
        {
            get { return this.Self.NumberFormat; }
            set { this.Self.NumberFormat = value; }
        }        

        public int GroupLevel
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsHidden
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }


        #region Functions
        /// <summary>
        /// Does nothing when a comment already exists, so the existing text is kept rather than
        /// replaced; CommentText changes it.
        /// </summary>
        public void AddComment(object text)
        {
            if (!this.HasComment())
            {
                this.Self.AddComment(text);
            }
        }

        /// <summary>
        /// Writes header and body as one comment separated by a newline, then bolds only the header
        /// using Excel's 1-based character positions. With header Note and body x, characters 1 to
        /// 4 are bolded and everything from character 5 on, the newline and the body, is set not
        /// bold. Header and body go through ToString, so neither may be null.
        /// </summary>
        public void AddCommentWithHeader(object header, object body)
        {
            if (!this.HasComment())
            {
                var headerString = header.ToString();
                var bodyString = body.ToString();
                var commentString = headerString + '\n' + bodyString;
                this.Self.AddComment(commentString);
                var boldedCharacters = this.Self.Comment.Shape.TextFrame.Characters(1, headerString.Length);
                var notBoldedCharacters = this.Self.Comment.Shape.TextFrame.Characters(headerString.Length + 1);
                boldedCharacters.Font.Bold = true;
                notBoldedCharacters.Font.Bold = false;
            }
        }

        /// <summary>
        /// Adds an expression-type condition with no operator and only the first formula.
        /// </summary>
        public IFormatCondition AddFormatConditionExpression(string formula)
        {
            return this.FormatConditions.Add(FormatConditionType.Expression, null, formula, null);
        }

        public IFormatCondition AddFormatCondition(FormatConditionType type, FormatConditionOperator? op, string formula1, string formula2 = null)
        {
            return this.FormatConditions.Add(type, op, formula1, formula2);
        }

        /// <summary>
        /// Anchors the link on this range with no sub-address; a null screen tip or display text is
        /// passed as Type.Missing so Excel uses its defaults.
        /// </summary>
        public void AddHyperlink(string address, string screenTip = null, string textToDisplay = null)
        {
            this.Self.Hyperlinks.Add(this.Self, address, Type.Missing, screenTip ?? Type.Missing, textToDisplay ?? Type.Missing);
        }

        /// <summary>
        /// Reads only the first hyperlink, because COM collections are 1-based, and wraps its
        /// address in a Uri, which throws UriFormatException if the address is not an absolute URI.
        /// Setting deletes every hyperlink on the range first, then adds one for the new URI's
        /// AbsoluteUri.
        /// </summary>
        public Uri Hyperlink
        {
            get => this.Self.Hyperlinks.Count > 0 ? new Uri(this.Self.Hyperlinks[1].Address) : null;
            set
            {
                this.Self.Hyperlinks.Delete();
                AddHyperlink(value.AbsoluteUri);
            }
        }

        /// <summary>
        /// Names without an exclamation mark are prefixed with this range's sheet name, quoted when
        /// the sheet name contains a space: Total on sheet My Data becomes 'My Data'!Total, and on
        /// sheet Data becomes Data!Total. Excel treats a sheet-prefixed name as local to that
        /// sheet.
        /// </summary>
        public void AddNameToWorksheetScope(string name)
        {
            if (!name.Contains("!"))
            {
                string worksheetName = this.Worksheet.Name;
                if (worksheetName.Contains(" "))
                {
                    if (!worksheetName.StartsWith("'"))
                    {
                        worksheetName = "'" + worksheetName;
                    }
                    if (!worksheetName.EndsWith("'"))
                    {
                        worksheetName += "'";
                    }
                }
                name = worksheetName + "!" + name;
            }
            this.Self.Name = name;
        }

        /// <summary>
        /// Delegates to the workbook, passing this range and overrideExistingName through
        /// unchanged.
        /// </summary>
        public void AddNameToWorkbookScope(string name, bool overrideExistingName=false)
        {
            this.Workbook.AddName(name, this, overrideExistingName);
        }


        /// <summary>
        /// The threaded-comment members, HasThreadedComment included, are not available through
        /// this wrapper and throw NotSupportedException.
        /// </summary>
        public void AddThreadedComment(object text)
        {
            throw new NotSupportedException("Use Aspose.Cell");
        }

        public void AddThreadedComment(string text, string authorName)
        {
            throw new NotSupportedException("Use Aspose.Cell");
        }

        public void InsertThreadedComment(IThreadedComment text)
        {
            throw new NotSupportedException("Use Aspose.Cell");
        }

        public List<IThreadedComment> GetThreadedComments()
        {
            throw new NotSupportedException("Use Aspose.Cell");
        }

        /// <summary>
        /// Deleting first replaces any existing rule on the range instead of combining with it;
        /// formula is the list source, such as comma-separated items or a range reference.
        /// </summary>
        public void AddValidationList(string formula)
        {
            this.Self.Validation.Delete();
            this.Self.Validation.Add(XlDVType.xlValidateList, Type.Missing, Type.Missing, formula);
        }

        /// <summary>
        /// Order matters: Excel can activate a range only on the active sheet of the active
        /// workbook, so the workbook and the sheet are activated first.
        /// </summary>
        public virtual void Activate()
        {
            this.Workbook.Activate();
            this.Worksheet.Activate();
            this.Self.Activate();
        }

        /// <summary>
        /// Fits column widths only; row heights are left unchanged.
        /// </summary>
        public virtual void AutoFit()
        {
            this.Self.Columns.AutoFit();
        }

        /// <summary>
        /// Finds every LineWeightStyle key whose (style, weight) pair equals the one requested and
        /// applies it through a fresh Borders wrapper, with black as the default colour. If several
        /// keys share the pair, each is applied in turn. A pair missing from the map throws
        /// NotSupportedException before any border changes.
        /// </summary>
        public virtual void ApplyBorder(BorderIndex index, LineStyle style = LineStyle.xlContinuous, Weight weight = Weight.xlThin, Color? color = null)
        {
            var mapping = Border.LineWeightStyleMap;
            if (mapping.ContainsValue((style, weight)))
            {
                foreach (var pair in mapping)
                {
                    if (pair.Value.Item1 == style && pair.Value.Item2 == weight)
                    {
                        new Borders(this.Self.Borders).ApplyBorder(index, pair.Key, color ?? Color.Black);
                    }
                }
            }
            else
            {
                throw new NotSupportedException($"LineStyle {style} {weight} is not supported");
            }
        }

        /// <summary>
        /// Applies the same style to each index in array order; an unsupported pair throws on the
        /// first index, so nothing is applied.
        /// </summary>
        public virtual void ApplyBorders(BorderIndex[] indexes, LineStyle style = LineStyle.xlContinuous,
            Weight weight = Weight.xlThin, Color? color = null)
        {
            foreach (var index in indexes)
            {
                ApplyBorder(index, style, weight, color);
            }
        }

        /// <summary>
        /// Skips the map lookup and applies the given LineWeightStyle directly; a null colour means
        /// black.
        /// </summary>
        public void ApplyBorder(BorderIndex index, LineWeightStyle lineWeightStyle, Color? color)
        {
            new Borders(this.Self.Borders).ApplyBorder(index, lineWeightStyle, color ?? Color.Black);
        }

        public void ApplyBorders(BorderIndex[] indexes, LineWeightStyle lineWeightStyle, Color? color = null)
        {
            foreach (var index in indexes)
            {
                this.ApplyBorder(index, lineWeightStyle, color ?? Color.Black);
            }
        }

        /// <summary>
        /// Copies every border of source onto this range through the cached Borders wrappers of
        /// both ranges.
        /// </summary>
        public virtual void ApplyBorders(IRange source)
        {
            this.Borders.DuplicateAllBorders(source.Borders);
        }

        public void ApplyInteriorPattern(InteriorPattern backroundType, Color color)
        {
            throw new NotImplementedException();
        }

        public virtual void Calculate()
        {
            this.Self.Calculate();
        }

        /// <summary>
        /// Keeps this range's rows and replaces its columns: B2:D5 with 6 and 7 gives F2:G5. A
        /// COMException from Excel, as for a column index of 0, yields null instead of throwing.
        /// </summary>
        public virtual IRange ChangeColumns(int startColumnIndex, int endColumnIndex)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            try
            {
                range =
                    this.Self.Worksheet.Range[
                        this.Self.Worksheet.Cells[this.Self.Row, startColumnIndex],
                        this.Self.Worksheet.Cells[this.Self.Row + this.Self.Rows.Count - 1, endColumnIndex]];
            }
            catch (COMException)
            {
            }
            return range == null ? null : new Range(range);
        }

        public IRange ChangeColumns(int columnIndex)
        {
            return this.ChangeColumns(columnIndex, columnIndex);
        }

        /// <summary>
        /// Shared by ShowDetail and HideDetail. Columns and rows are tried separately, so a failure
        /// on one does not stop the other, and both failures are silent.
        /// </summary>
        private void ChangeDetail(bool show)
        {
            try
            {
                this.Self.EntireColumn.ShowDetail = show;
            }
            catch (COMException)
            {
            }

            try
            {
                this.Self.EntireRow.ShowDetail = show;
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Row counterpart of ChangeColumns: B2:D5 with 10 and 12 gives B10:D12, and a COMException
        /// yields null.
        /// </summary>
        public IRange ChangeRows(int startRowIndex, int endRowIndex)
        {
            Microsoft.Office.Interop.Excel.Range range = null;
            try
            {
                range =
                    this.Self.Worksheet.Range[
                        this.Self.Worksheet.Cells[startRowIndex, this.Self.Column],
                        this.Self.Worksheet.Cells[endRowIndex, this.Self.Column + this.Self.Columns.Count - 1]];
            }
            catch (COMException)
            {
            }
            return range == null ? null : new Range(range);
        }

        public IRange ChangeRows(int rowIndex)
        {
            return ChangeRows(rowIndex, rowIndex);
        }

        /// <summary>
        /// Clears values and formulas but leaves formatting in place.
        /// </summary>
        public void ClearContents(bool usePutValue = false)
        {
            this.Self.ClearContents();
        }

        /// <summary>
        /// Copies to the clipboard; Paste calls this on its copyRange before pasting.
        /// </summary>
        public void Copy()
        {
            this.Self.Copy();
        }

        public void Cut()
        {
            this.Self.Cut();
        }

        /// <summary>
        /// Up and Left are rejected, because only Right and Down have an insert-and-shift
        /// counterpart.
        /// </summary>
        public void Cut(IRange pasteRange, Direction direction)
        {
            switch (direction)
            {
                case Direction.Right:
                    Cut(pasteRange, CutPasteDirection.Right);
                    break;
                case Direction.Down:
                    Cut(pasteRange, CutPasteDirection.Down);
                    break;
                default:
                    throw new ArgumentException("direction must be 'down' or 'right'");
            }
        }

        /// <summary>
        /// Moves this range into destinationRange by inserting cells there, which shifts existing
        /// cells down or right, and then cutting the source into the gap. When source and
        /// destination share a worksheet, the cells left behind at the source are then deleted with
        /// the opposite shift, up for down and left for right, which closes the hole.
        /// </summary>
        public void Cut(IRange destinationRange, CutPasteDirection direction)
        {
            XlInsertShiftDirection shift_direction;
            switch (direction)
            {
                case CutPasteDirection.Down:
                    shift_direction = XlInsertShiftDirection.xlShiftDown;
                    break;
                case CutPasteDirection.Right:
                    shift_direction = XlInsertShiftDirection.xlShiftToRight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, "Invalid CutPasteDirection");
            }

            // found a bug in Excel's clipboard object that requires a different approach for copying
            // and cutting down
            // http://stackoverflow.com/questions/13750548/cut-and-insert-cells-in-excel-using-c-sharp

            // but only do the hack if cutting within the same worksheet
            bool sameWorksheet = this.Workbook.FullName == destinationRange.Workbook.FullName && this.Worksheet.Name == destinationRange.Worksheet.Name;

            // The destination address is captured before Insert, which shifts the destination's
            // cells away; rng2 is looked up again from that address afterwards, so it names the
            // freshly inserted cells.
            var str1 = destinationRange.GetAddress(includeWorksheetName: true);
            ((Range)destinationRange).Self.Insert(shift_direction);
            // The source address is read after the insertion, so it names where the source sits
            // once the destination cells are in place; that is the block deleted below.
            var str2 = this.GetAddress(includeWorksheetName: true);
            var rng2 = (Range)destinationRange.Workbook.GetRangeByAddress(str1);
            this.Self.Cut(rng2.Self);

            if (sameWorksheet)
            {
                var originalRng = (Range)this.Workbook.GetRangeByAddress(str2);
                originalRng.Self.Delete(shift_direction == XlInsertShiftDirection.xlShiftDown
                    ? XlDeleteShiftDirection.xlShiftUp
                    : XlDeleteShiftDirection.xlShiftToLeft);
            }
        }

        /// <summary>
        /// A plain cut with no insertion, which overwrites the destination; destinationRange must
        /// be this class, since its Self is taken by cast.
        /// </summary>
        public void Cut(IRange destinationRange)
        {
            this.Self.Cut(((Range)destinationRange).Self);
        }

        public void Copy(IRange destinationRange)
        {
            this.Self.Copy(((Range)destinationRange).Self);
        }

        /// <summary>
        /// Only Up and Left are valid shifts for deletion; any other direction throws
        /// ArgumentException before anything is deleted.
        /// </summary>
        public void Delete(Direction direction = Direction.Up)
        {
            if (direction == Direction.Up)
            {
                this.Self.Delete(XlDeleteShiftDirection.xlShiftUp);
            }
            else if (direction == Direction.Left)
            {
                this.Self.Delete(XlDeleteShiftDirection.xlShiftToLeft);
            }
            else
            {
                throw new ArgumentException("You can only set shift direction to Up or Left");
            }
        }

        public void DeleteComment()
        {
            if (this.HasComment())
            {
                this.Self.Comment.Delete();
            }
        }

        public virtual void DeleteFormatConditions()
        {
            this.FormatConditions.Delete();
        }

        public void DuplicateFormatting(IRange targetCell, bool honourGrouping, bool honourRowColumnDimensions)
        {
            throw new NotImplementedException();
        }

        [Obsolete("Use group from the Worksheet level instead")]
        public void Group()
        {
            this.Self.Group();
        }

        /// <summary>
        /// Returns whatever Excel's FillDown returns, unchanged.
        /// </summary>
        public object FillDown()
        {
            return this.Self.FillDown();
        }

        /// <summary>
        /// Activating first makes this range's workbook and sheet active, so the application-level
        /// FreezePanes call acts on this sheet's window.
        /// </summary>
        public void FreezePanes(bool freeze)
        {
            this.Activate();
            this.Workbook.Application.FreezePanes(freeze);
        }

        public void HideDetail()
        {
            this.ChangeDetail(false);
        }

        /// <summary>
        /// Shifts existing cells right or down to make room; any other direction leaves the sheet
        /// unchanged.
        /// </summary>
        public void InsertRange(Direction direction)
        {
            if (direction == Direction.Right)
            {
                this.Self.Insert(XlInsertShiftDirection.xlShiftToRight);
            }
            else if (direction == Direction.Down)
            {
                this.Self.Insert(XlInsertShiftDirection.xlShiftDown);
            }
        }

        /// <summary>
        /// True only when both the wrapper and Self report a comment.
        /// </summary>
        public bool HasComment()
        {
            return this.Comment != null && Self.Comment != null;
        }

        /// <summary>
        /// Reading Validation.Type serves as a probe: Excel raises a COMException when the range
        /// has no validation, and that is reported as false.
        /// </summary>
        public bool HasDataValidation()
        {
            try
            {
                var fetch = this.Self.Validation.Type;
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        public bool HasThreadedComment()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True when every cell's Value2 is null, and also for a null range, whose cell sequence is
        /// empty; a formula returning an empty string is not null and counts as not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return this.GetCells().All(c => c.Value == null);
        }

        public void Merge()
        {
            this.Self.Merge();
        }

        /// <summary>
        /// Same size as this range, moved by the offsets: B2 with (1, 2) gives D3.
        /// </summary>
        public virtual IRange Offset(int rowOffset, int columnOffset)
        {
            return new Range(this.Self.Offset[rowOffset, columnOffset]);
        }

        /// <summary>
        /// Pastes from the clipboard into this range. When copyRange is this class it is copied
        /// first; otherwise whatever the clipboard already holds is pasted. pasteAll does a single
        /// full paste and returns, ignoring every other flag. Without it, each set flag issues its
        /// own PasteSpecial in the order below, so a later paste can overwrite an earlier one, for
        /// example values pasted after formulas.
        /// </summary>
        public void Paste(bool pasteAll, IRange copyRange = null, bool pasteAllExceptBorders = false, bool pasteAllMergingConditionalFormats = false, bool pasteAllUsingSourceTheme = false, bool pasteColumnWidths = false, bool pasteComments = false, bool pasteFormats = false, bool pasteFormulas = false, bool pasteFormulasAndNumberFormats = false, bool pasteValidation = false, bool pasteValues = false, bool pasteValuesAndNumberFormats = false)
        {
            // Paste from internal Clipboard, so range must be copied manually
            if (copyRange is Range r)
            {
                r.Copy();
            }

            if (pasteAll)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                    Type.Missing, Type.Missing);
                return;
            }

            if (pasteAllExceptBorders)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteAllExceptBorders,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteAllMergingConditionalFormats)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteAllMergingConditionalFormats,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteAllUsingSourceTheme)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteAllUsingSourceTheme,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteColumnWidths)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteColumnWidths,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteComments)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteComments,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteFormats)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteFormats, XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                    Type.Missing, Type.Missing);
            }

            if (pasteFormulas)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteFormulas,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteFormulasAndNumberFormats)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteFormulasAndNumberFormats,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteValidation)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteValidation,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }

            if (pasteValues)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone,
                    Type.Missing, Type.Missing);
            }

            if (pasteValuesAndNumberFormats)
            {
                this.Self.PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats,
                    XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Activates and selects this range, then calls the worksheet's Paste, which pastes at the
        /// current selection.
        /// </summary>
        public void Paste2()
        {
            this.Activate();
            this.Self.Select();
            this.Self.Worksheet.Paste(Type.Missing, Type.Missing);
        }

        public void RemoveAllBorders()
        {
            this.Borders.RemoveAllBorders();
        }

        /// <summary>
        /// Removes only the listed borders, by setting each to BorderStyleNone; other edges are
        /// untouched.
        /// </summary>
        public void RemoveBorders(BorderIndex[] borderIndexes)
        {
            foreach (BorderIndex t in borderIndexes)
            {
                this.Borders.ApplyBorder(t, LineWeightStyle.BorderStyleNone);
            }
        }

        public void RemoveDataValidation()
        {
            this.Self.Validation.Delete();
        }

        public virtual void RemoveInteriorColor()
        {
            this.Interior.SetNoFill();
        }

        /// <summary>
        /// Replaces occurrences of oldText with newText in the range's cells, leaving Excel's other
        /// Replace options at their defaults.
        /// </summary>
        public virtual void Replace(string oldText, string newText)
        {
            this.Self.Replace(oldText, newText);
        }

        public virtual void Select()
        {
            this.Self.Select();
        }

        public void ShowDetail()
        {
            this.ChangeDetail(true);
        }

        /// <summary>
        /// Sorts by up to three keys. Each given key must lie within this range, judged by its
        /// top-left cell's row and column, or ArgumentException is thrown before Excel is called:
        /// sorting B2:D10 by E2 fails because column 5 is past the last column, 2 + 3 - 1 = 4.
        /// headerInRange maps to yes or no, never to Excel's guess option.
        /// </summary>
        public void Sort(IRange sortField1, bool ascendingSortOrder1, bool headerInRange, IRange sortField2 = null, bool? ascendingSortOrder2 = default(bool?),
            IRange sortField3 = null, bool? ascendingSortOrder3 = default(bool?))
        {
            XlYesNoGuess headerOption = headerInRange ? XlYesNoGuess.xlYes : XlYesNoGuess.xlNo;
            XlSortOrder sortOrder1 = ascendingSortOrder1 ? XlSortOrder.xlAscending : XlSortOrder.xlDescending;
            
            // Setting value which may not have been passed through.
            // When calling the sort function, if sortOrder2 or sortField2 has not be assinged (is null), Type.Missing will be used
            object sort2 = sortField2 ?? Type.Missing;
            // A key given without an order is passed with Type.Missing, which leaves the order to
            // Excel's default.
            object sortOrder2 = ascendingSortOrder2 == null ? Type.Missing : ((bool)ascendingSortOrder2 ? XlSortOrder.xlAscending : XlSortOrder.xlDescending);
            object sort3 = sortField3 ?? Type.Missing;
            object sortOrder3 = ascendingSortOrder3 == null ? Type.Missing : ((bool)ascendingSortOrder3 ? XlSortOrder.xlAscending : XlSortOrder.xlDescending);

            string outsideSortFieldMessage = "All sortFields must be within the range to sort.";

            // Check each field's column is inside the Range's leftmost and rightmost
            int firstColumnIndex = this.Self.Column;
            int lastColumnIndex = (firstColumnIndex + this.Self.Columns.Count) - 1;

            // The list can hold nulls for omitted keys, and both checks skip them.
            var sortFieldsList = new List<IRange> {sortField1, sortField2, sortField3};
            foreach (IRange range in sortFieldsList)
            {
                if (range != null)
                {
                    if (range.Column < firstColumnIndex || range.Column > lastColumnIndex)
                    {
                        throw new ArgumentException(outsideSortFieldMessage);
                    }
                }
            }

            // Check each field's row is inside the Range's topmost and bottommost
            int firstRowIndex = this.Self.Row;
            int lastRowIndex = (firstRowIndex + this.Self.Rows.Count) - 1;

            foreach (IRange range in sortFieldsList)
            {
                if (range != null)
                {
                    if (range.Row < firstRowIndex || range.Row > lastRowIndex)
                    {
                        throw new ArgumentException(outsideSortFieldMessage);
                    }
                }
            }

            // Cast to Range class to get the underlying interop Range
            this.Self.Sort(((Range) sortField1).Self,
                sortOrder1,
                sort2 == Type.Missing ? (object) Type.Missing : (((Range) sort2).Self),
                Type.Missing,
                sortOrder2,
                sort3 == Type.Missing ? (object) Type.Missing : (((Range) sort3).Self),
                sortOrder3,
                headerOption);
        }

        /// <summary>
        /// A COMException, as when there is nothing to ungroup, is ignored.
        /// </summary>
        public void Ungroup()
        {
            try
            {
                this.Self.Ungroup();
            }
            catch (COMException)
            {
            }
        }

        public void UnMerge()
        {
            this.Self.UnMerge();
        }

        /// <summary>
        /// external takes precedence over includeWorksheetName. With the defaults, B2 comes back as
        /// $B$2, and with both absolute flags false as B2. The sheet-qualified form is built
        /// through NameIdentifier from the plain address and this sheet's name.
        /// </summary>
        public virtual string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, bool external = false, bool includeWorksheetName = false)
        {
            if (external)
            {
                //[rowAbsolute over columnAbsolute !!]
                return (string) this.Self.Address[rowAbsolute, columnAbsolute, XlReferenceStyle.xlA1, external];
            }
            if (includeWorksheetName == true)
            {
                //[rowAbsolute over columnAbsolute !!]
                var address = (string) this.Self.Address[rowAbsolute, columnAbsolute, XlReferenceStyle.xlA1];
                var nameIdentifier = new NameIdentifier(address, this.Worksheet.Name);
                return nameIdentifier.FullIdentifier;
            }

            //[rowAbsolute over columnAbsolute !!]
            return (string) this.Self.Address[rowAbsolute, columnAbsolute, XlReferenceStyle.xlA1];
        }

        /// <summary>
        /// Lazily yields a new wrapper for each cell; a null range yields nothing instead of
        /// throwing.
        /// </summary>
        public virtual IEnumerable<IRange> GetCells()
        {
            if (!this.IsNull)
            {
                foreach (Microsoft.Office.Interop.Excel.Range cell in this.Self.Cells)
                {
                    yield return new Range(cell);
                }
            }
        }

        /// <summary>
        /// A null source is ignored; otherwise all borders are copied, as in ApplyBorders(IRange).
        /// </summary>
        public virtual void DuplicateBorderProperties(IRange sourceCell)
        {
            if (sourceCell != null)
            {
                this.Borders.DuplicateAllBorders(sourceCell.Borders);
            }
        }

        /// <summary>
        /// B2 resized to (2, 2) gives B2:C3. A COMException, as for sizes below 1, becomes
        /// InvalidRangeException naming the range, the sizes, the workbook and the sheet.
        /// </summary>
        public virtual IRange Resize(int rowSize, int columnSize)
        {
            Microsoft.Office.Interop.Excel.Range resizedRange = null;
            try
            {
                resizedRange = this.Self.Resize[rowSize, columnSize];
            }
            catch (COMException)
            {
                throw new Exceptions.InvalidRangeException(
                    $"Cannot resize range {this.GetAddress(includeWorksheetName: false)} by {rowSize} row(s) and {columnSize} column(s) in [{this.Workbook.Name}]{this.Worksheet.Name}");
            }

            return resizedRange == null ? null : new Range(resizedRange);
        }

        /// <summary>
        /// Both sides null gives null, and one null side gives the other unchanged. Ranges on
        /// different sheets or workbooks throw InvalidRangeUnionException, because Excel's Union
        /// works within one sheet. The union itself comes from the application's Union, reached by
        /// casting to the concrete Application wrapper.
        /// </summary>
        public virtual IRange Union(IRange otherRange)
        {
            if (this.IsNull)
            {
                if (otherRange == null || otherRange.IsNull)
                {
                    return null;
                }
            }
            if (this.IsNull)
            {
                return otherRange;
            }
            if (otherRange == null || otherRange.IsNull)
            {
                return this;
            }
            if (this.Worksheet.Name != otherRange.Worksheet.Name || this.Workbook.FullName != otherRange.Workbook.FullName)
            {
                throw new Exceptions.InvalidRangeUnionException(this.Worksheet, otherRange.Worksheet);
            }
            return new Range(((Application)this.Workbook.Application).Self.Union(this.Self, ((Range)otherRange).Self));
        }

        /// <summary>
        /// Returns null when either side is null and throws InvalidRangeException across sheets or
        /// workbooks. For disjoint ranges Excel's Intersect returns null, so the result is a
        /// wrapper whose IsNull is true rather than null. Any COMException becomes
        /// RangeIntersectionException with Excel's message.
        /// </summary>
        public virtual IRange Intersection(IRange otherRange)
        {
            if (this.IsNull || otherRange == null || otherRange.IsNull)
            {
                return null;
            }
            if (this.Workbook.FullName != otherRange.Workbook.FullName || this.Worksheet.Name != otherRange.Worksheet.Name)
            {
                throw new Exceptions.InvalidRangeException("Can't Intersect range from ["+this.Workbook.Name+ "]" + this.Worksheet.Name + " with range from ["+ otherRange.Workbook.Name + "]" + otherRange.Worksheet.Name);
            }
            try
            {
                return new Range(((Application)this.Workbook.Application).Self.Intersect(this.Self, ((Range)otherRange).Self));
            }
            catch(COMException ex)
            {
                throw new Exceptions.RangeIntersectionException(ex.Message);
            }
        }

        /// <summary>
        /// Null when either side is null; for disjoint ranges the null wrapper yields an empty
        /// sequence.
        /// </summary>
        public virtual IEnumerable<IRange> EnumerableIntersection(IRange otherRange)
        {
            return this.Intersection(otherRange)?.GetCells();
        }

        /// <summary>
        /// Bolds length characters starting at the 1-based startCharacter, so (1, 4) bolds the
        /// first four. COM errors, such as positions past the end of the text, are ignored.
        /// </summary>
        public virtual void SetCharactersFontBold(int startCharacter, int length)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Characters characters = this.Self.Characters[startCharacter, length];
                new Characters(characters).FontBold = true;
            }
            catch (COMException)
            {
            }
        }

        public virtual void SetArrayFormula(string formula)
        {
            throw new NotImplementedException();
        }

        public virtual void SetDynamicArrayFormula(string formula, bool calculateValue = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A single cell is judged directly by GetSpecialCells and a multi-cell range by Excel; the
        /// result is null when no cell is blank.
        /// </summary>
        public virtual IRange GetBlankCells()
        {
            return this.GetSpecialCells(this.Self, XlCellType.xlCellTypeBlanks);
        }

        /// <summary>
        /// The GetEnumerable methods turn a null result into an empty list, so callers can
        /// enumerate without checking for null.
        /// </summary>
        public virtual IEnumerable<IRange> GetEnumerableBlankCells()
        {
            return this.GetBlankCells()?.GetCells() ?? new List<IRange>();
        }

        /// <summary>
        /// The special-cell result is filtered again by calling HasComment on each cell.
        /// </summary>
        public virtual IEnumerable<IRange> GetEnumerableCommentCells()
        {
            var comments = GetSpecialCells(this.Self, XlCellType.xlCellTypeComments)?.GetCells().Where(c => c.HasComment());
            return comments ?? new List<IRange>();
        }

        public virtual IRange GetConstantCells()
        {
            return this.GetSpecialCells(this.Self, XlCellType.xlCellTypeConstants);
        }

        public virtual IEnumerable<IRange> GetEnumerableConstantCells()
        {
            return this.GetConstantCells()?.GetCells() ?? new List<IRange>();
        }

        /// <summary>
        /// Error cells are found in two passes, error constants and error formulas, and then
        /// merged. Union returns its receiver when the other side is null, so either pass may come
        /// back empty. The result is null only when both passes find nothing.
        /// </summary>
        public virtual IRange GetErrorCells()
        {
            Range errorConstantCells = this.GetSpecialCells(this.Self, XlCellType.xlCellTypeConstants, XlSpecialCellsValue.xlErrors);
            Range errorFormulaCells = this.GetSpecialCells(this.Self, XlCellType.xlCellTypeFormulas, XlSpecialCellsValue.xlErrors);

            if (errorConstantCells == null && errorFormulaCells == null)
            {
                return null;
            }
            if (errorConstantCells != null)
            {
                return errorConstantCells.Union(errorFormulaCells);
            }
            return errorFormulaCells.Union(errorConstantCells);
        }

        public virtual IEnumerable<IRange> GetEnumerableErrorCells()
        {
            return this.GetErrorCells()?.GetCells() ?? new List<IRange>();
        }

        public virtual IRange GetFormulaCells()
        {
            return this.GetSpecialCells(this.Self, XlCellType.xlCellTypeFormulas);
        }

        public virtual IEnumerable<IRange> GetEnumerableFormulaCells()
        {
            return this.GetFormulaCells()?.GetCells() ?? new List<IRange>();
        }

        /// <summary>
        /// For a single cell the type is decided from the cell itself without calling SpecialCells:
        /// constants are non-formula cells with a non-null value, blanks have a null value,
        /// formulas use HasFormula and comments use HasComment. Other types, and every multi-cell
        /// range, go to SpecialCells, and its COMException when no cells match becomes null. The
        /// single-cell check reads this range rather than the range argument; every caller here
        /// passes this.Self.
        /// </summary>
        private Range GetSpecialCells(Microsoft.Office.Interop.Excel.Range range, XlCellType cellType)
        {
            try
            {
                if (this.CountCells == 1)
                {
                    switch (cellType)
                    {
                        case XlCellType.xlCellTypeComments:
                            return this.HasComment() ? new Range(this.Self) : null;
                        case XlCellType.xlCellTypeConstants:
                            return !this.HasFormula && this.Value != null ? new Range(this.Self) : null;
                        case XlCellType.xlCellTypeFormulas:
                            return this.HasFormula ? new Range(this.Self) : null;
                        case XlCellType.xlCellTypeBlanks:
                            return this.Value == null ? new Range(this.Self) : null;
                    }
                }
                return new Range(range.SpecialCells(cellType));
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Value-filtered form, used for error cells. It has no single-cell shortcut, which is why
        /// HasError resizes a single cell before asking.
        /// </summary>
        private Range GetSpecialCells(Microsoft.Office.Interop.Excel.Range range, XlCellType cellType, XlSpecialCellsValue cellValue)
        {
            try
            {
                return new Range(range.SpecialCells(cellType, cellValue));
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Expands one parsed reference into cells. Two or more worksheet-name matches throw
        /// InvalidRangeException. Exactly one match means the string is resolved by
        /// Workbook.GetRangeByAddress, and none means it is resolved on this range's worksheet.
        /// </summary>
        private IEnumerable<IRange> ResolveRangesFromPrecedentString(string precedentString)
        {
            List<string> workbookMatches = AddressParser.GetWorksheetNameMatches(precedentString).Select(m => m.Value).ToList();

            // The regex is too broad - multiple workbooks are being captured because "'[]" is an IGNORE_PATTERN (no good fix for this as of now)
            if (workbookMatches.Count >= 2)
            {
                throw new Exceptions.InvalidRangeException("A precedent has been parsed as spanning two or more workbooks: " + string.Join(",", workbookMatches));
            }

            // local workbook reference - get all cells from the current workbook
            if (workbookMatches.Count == 1)
            {
                var precedentWorkbook = Workbook.GetRangeByAddress(precedentString);
                return precedentWorkbook.GetCells();
            }

            // current workbook reference
            return Worksheet.GetRange(precedentString).GetCells();
        }

        /// <summary>
        /// When the reference carries a worksheet name, it must contain exactly one cell address or
        /// a plain Exception is thrown. The ref argument is then replaced by that address alone,
        /// and the worksheet named by the first match is returned. Without a worksheet name, the
        /// string is left alone and this range's worksheet is returned.
        /// </summary>
        private IWorksheet GetWorksheetForCellPrecedent(ref string currentPrecedentString)
        {
            List<Match> worksheetMatches = AddressParser.GetWorksheetNameMatches(currentPrecedentString).ToList();

            if (worksheetMatches.Count > 0)
            {
                List<Match> cellMatches = AddressParser.GetCellAddresses(currentPrecedentString).ToList();
                if (cellMatches.Count != 1)
                {
                    throw new Exception();
                }

                // remove worksheet name from string to prepare it for calling GetRange
                currentPrecedentString = cellMatches.First().Value;

                //Get the worksheet that we should evaluate this formula's reference in
                return this.Workbook.GetWorksheet(worksheetMatches.First().Value);
            }

            return this.Worksheet;
        }

        public bool IsInteriorColorNoFill()
        {
            return this.Interior.IsNoFill();
        }

        public void SetFormula(string formula, bool checkAddIn)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
