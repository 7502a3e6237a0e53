/*
 * Wraps one Aspose.Cells cell behind the IRange interface and converts between the interface's
 * 1-based Row and Column and the library's 0-based indices. Most members act through Self.
 * Formatting setters fetch the cell's style, edit it and write it back with SetStyle. Comment
 * members go through the comment found at the cell's position. Dependency members wrap library
 * cells or areas as new Cell or range objects. Tables and switches map interface enums such as
 * BorderIndex, LineStyle, Weight and InteriorPattern onto library enums, and unmapped values
 * throw. Members with no single-cell meaning throw NotImplementedException or
 * NotSupportedException.
 */
using System;
using Aspose.Cells;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using XlInterface;
using System.Drawing;
using System.Collections.Generic;

namespace Aspose
{
    /// <summary>
    /// Single-cell implementation of IRange. Count, CountCells, RowsCount and ColumnsCount are all
    /// 1, and the enumerators yield this instance at most once.
    /// </summary>
    public class Cell : IRange<Cells.Cell>
    {
        /// <summary>
        /// Holds the library cell as given. Every other member reads its worksheet, workbook, row
        /// and column through it, so it must not be null.
        /// </summary>
        public Cell(Cells.Cell cell)
        {
            Self = cell;
        }

        /// <summary>
        /// The wrapped library cell. Its Row and Column are 0-based, unlike this class's Row and
        /// Column.
        /// </summary>
        public Cells.Cell Self { get; }

        /// <summary>
        /// Builds a new Application wrapper around the owning workbook on each access, so two reads
        /// do not return the same instance.
        /// </summary>
        public IApplication Application => new Application(Self.Worksheet.Workbook);

        public IBorders Borders
        {
            // The borders are read from the cell's current style. Changes made on the returned
            // wrapper are not written back by this getter.
            get => new Borders(Self.GetStyle().Borders);
            set
            {
                // Gets the style, copies every border from the given value into it, then writes
                // the whole style back with SetStyle.
                Cells.Style style = Self.GetStyle(false);
                new Borders(style.Borders).DuplicateAllBorders(value);
                Self.SetStyle(style);
            }
        }

        /// <summary>
        /// Converts the library's 0-based column to the interface's 1-based form. For example,
        /// library column 0 (A) becomes 1.
        /// </summary>
        public int Column => Self.Column + 1;

        public IRange Columns => throw new NotImplementedException();

        /// <summary>
        /// A single cell has exactly one column, so the sequence is just this cell.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRange> EnumerableColumns { get { yield return this; } }

        /// <summary>
        /// The comment anchored at this cell's 0-based position. Members below either null-check it
        /// or use it directly, so the unchecked ones expect a comment to exist.
        /// </summary>
        private Cells.Comment AsposeComment => Self.Worksheet.Comments[Self.Row, Self.Column];

        /// <summary>
        /// Maps interface border positions to library border types. Both ApplyBorder overloads and
        /// RemoveBorders look up entries here, and RemoveAllBorders uses its eight keys. The
        /// dictionary is rebuilt on every access.
        /// </summary>
        internal static Dictionary<BorderIndex, BorderType> BorderIndexes =>
            new Dictionary<BorderIndex, BorderType>()
            {
                { BorderIndex.xlEdgeLeft, BorderType.LeftBorder },
                { BorderIndex.xlEdgeTop, BorderType.TopBorder },
                { BorderIndex.xlEdgeBottom, BorderType.BottomBorder },
                { BorderIndex.xlEdgeRight, BorderType.RightBorder },
                { BorderIndex.xlDiagonalDown, BorderType.DiagonalDown },
                { BorderIndex.xlDiagonalUp, BorderType.DiagonalUp },
                { BorderIndex.xlInsideHorizontal, BorderType.Horizontal },
                { BorderIndex.xlInsideVertical, BorderType.Vertical }
            };

        private Dictionary<Weight, CellBorderType> BorderWeights =>
            new Dictionary<Weight, CellBorderType>()
            {
                { Weight.xlHairline, CellBorderType.Hair },
                { Weight.xlThin, CellBorderType.Thin },
                { Weight.xlMedium, CellBorderType.Medium },
                { Weight.xlThick, CellBorderType.Thick }
            };

        private Dictionary<LineStyle, CellBorderType> BorderStyles =>
           new Dictionary<LineStyle, CellBorderType>()
           {
                { LineStyle.xlContinuous, CellBorderType.Medium },
                { LineStyle.xlDashDot, CellBorderType.DashDot },
                { LineStyle.xlDashDotDot, CellBorderType.DashDotDot },
                { LineStyle.xlDot, CellBorderType.Dotted },
                { LineStyle.xlDouble, CellBorderType.Double},
                { LineStyle.xlLineStyleNone, CellBorderType.None },
                { LineStyle.xlSlantDashDot, CellBorderType.SlantedDashDot }
           };

        /// <summary>
        /// Reads the grouping outline level of this cell's column from the worksheet. Setting it is
        /// not supported at cell level.
        /// </summary>
        public int ColumnOutlineLevel
        {
            get => Self.Worksheet.Cells.GetGroupedColumnOutlineLevel(Self.Column);
            set => throw new NotSupportedException();
        }

        public double CommentShapeHeight
        {
            // Uses the comment's own HeightCM rather than its shape's, and does not null-check,
            // unlike CommentShapeHeightCm below.
            get => AsposeComment.HeightCM;
            set => AsposeComment.HeightCM = value;
        }

        public double CommentShapeHeightCm
        {
            // Returns 0 when the cell has no comment. The setter quietly does nothing in that
            // case, so callers need no existence check.
            get => AsposeComment?.CommentShape.HeightCM ?? 0;
            set
            {
                if (AsposeComment != null)
                {
                    AsposeComment.CommentShape.HeightCM = value;
                }
            }
        }

        public double CommentShapeHeightPt
        {
            // Same null handling as the centimetre version, but in points.
            get => AsposeComment?.CommentShape.HeightPt ?? 0;
            set
            {
                if (AsposeComment != null)
                {
                    AsposeComment.CommentShape.HeightPt = value;
                }
            }
        }

        public double CommentShapeLeft
        {
            // LeftToCorner is an integer on the shape, so the setter truncates fractional values.
            // For example, 12.7 becomes 12.
            get => AsposeComment.CommentShape.LeftToCorner;
            set => AsposeComment.CommentShape.LeftToCorner = (int)value;
        }

        public double CommentShapeTop
        {
            // Same integer truncation as CommentShapeLeft, applied to the top offset.
            get => AsposeComment.CommentShape.TopToCorner;
            set => AsposeComment.CommentShape.TopToCorner = (int)value;
        }

        public double CommentShapeWidth
        {
            // Does not null-check the comment, unlike CommentShapeWidthCm and CommentShapeWidthPt.
            get => AsposeComment.CommentShape.WidthCM;
            set => AsposeComment.CommentShape.WidthCM = value;
        }

        public double CommentShapeWidthPt
        {
            // Returns 0 and ignores writes when there is no comment, matching the other Pt and Cm
            // variants.
            get => AsposeComment?.CommentShape.WidthPt ?? 0;
            set
            {
                if (AsposeComment != null)
                {
                    AsposeComment.CommentShape.WidthPt = value;
                }
            }
        }

        public double CommentShapeWidthCm
        {
            get => AsposeComment?.CommentShape.WidthCM ?? 0;
            set
            {
                if (AsposeComment != null)
                {
                    AsposeComment.CommentShape.WidthCM = value;
                }
            }
        }

        public Placement CommentShapePlacement
        {
            get
            {
                // Only the three placement kinds known to the interface are translated. Any other
                // library value raises ArgumentOutOfRangeException rather than being guessed.
                switch (AsposeComment.CommentShape.Placement)
                {
                    case Aspose.Cells.Drawing.PlacementType.Move:
                        return Placement.xlMove;

                    case Aspose.Cells.Drawing.PlacementType.FreeFloating:
                        return Placement.xlFreeFloating;

                    case Aspose.Cells.Drawing.PlacementType.MoveAndSize:
                        return Placement.xlMoveAndSize;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                Aspose.Cells.Drawing.PlacementType pt;

                // Inverse of the getter mapping. The value is validated before the comment is
                // touched, so an unsupported Placement leaves the shape unchanged.
                switch (value)
                {
                    case Placement.xlMove:
                        pt = Aspose.Cells.Drawing.PlacementType.Move;
                        break;

                    case Placement.xlFreeFloating:
                        pt = Aspose.Cells.Drawing.PlacementType.FreeFloating;
                        break;

                    case Placement.xlMoveAndSize:
                        pt = Aspose.Cells.Drawing.PlacementType.MoveAndSize;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                AsposeComment.CommentShape.Placement = pt;
            }
        }

        public string CommentText
        {
            // Plain-text note of the comment. AddCommentWithHeader writes HtmlNote instead, so
            // formatted text is available through CommentHtmlNote.
            get => AsposeComment.Note;
            set => AsposeComment.Note = value;
        }
        public string CommentHtmlNote
        {
            get => AsposeComment.HtmlNote;
            set => AsposeComment.HtmlNote = value;
        }

        public bool CommentVisible
        {
            get => AsposeComment.IsVisible;
            set => AsposeComment.IsVisible = value;
        }

        public Color? CommentBackgroundColor
        {
            // Null both when there is no comment and when none is resolved. The setter ignores a
            // null value as well as a missing comment.
            get => AsposeComment?.CommentShape.Fill.SolidFill.Color;
            set
            {
                if (AsposeComment != null && value.HasValue)
                {
                    AsposeComment.CommentShape.Fill.SolidFill.Color = value.Value;
                }
            }
        }

        public int Count { get => 1; }

        public int CountCells => 1;

        public IRange Dependents => throw new NotImplementedException();

        public System.Collections.Generic.IEnumerable<IRange> DependentCells => throw new NotImplementedException();

        [Obsolete("Use detail shown from the Worksheet level instead")]
        public bool? DetailShown => throw new NotImplementedException();

        public IRange DirectDependents => throw new NotImplementedException();

        /// <summary>
        /// Lazily wraps each cell the library reports from GetDependents(false) in a new Cell. The
        /// call is made only when enumeration starts.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRange> DirectDependentCells
        {
            get
            {
                foreach (Cells.Cell c in Self.GetDependents(false))
                {
                    yield return new Cell(c);
                }
            }
        }

        public IRange DirectPrecedents => throw new NotImplementedException();

        /// <summary>
        /// Removes duplicates from the non-distinct sequence using RangeComparer. Overlapping
        /// references would otherwise repeat cells; for example, SUM(A1:B2,B2:C3) yields B2 twice.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRange> DirectPrecedentsSameSheetInUsedRange =>
            DirectPrecedentsSameSheetInUsedRangeNonDistinct.Distinct(RangeComparer.Instance);

        /// <summary>
        /// Yields the cells this cell's formula refers to that lie on the same sheet. Cells outside
        /// the used data range are dropped. Non-formula cells yield nothing.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<IRange> DirectPrecedentsSameSheetInUsedRangeNonDistinct
        {
            get
            {
                if (!HasFormula)
                {
                    yield break;
                }

                // Skips external-link and other-sheet areas. The remaining areas have their
                // 0-based bounds shifted to 1-based for GetRange. Each range is then clipped to
                // the used data range, and empty intersections (null) are dropped before the
                // ranges are flattened into cells. For example, an area starting at row 0, column
                // 0 and ending at row 1, column 1 becomes GetRange(1,1,2,2), which is A1:B2.
                var rangesToEnumerate = Self.GetPrecedents()
                    .Where(referredArea => !referredArea.IsExternalLink
                                            && referredArea.SheetName == Self.Worksheet.Name)
                    .Select(referredArea => Workbook.GetWorksheet(referredArea.SheetName)
                                                    .GetRange( // ref.Start/EndRows are 0-based, and ranges are 1-based
                                                            referredArea.StartRow + 1,
                                                            referredArea.StartColumn + 1,
                                                            referredArea.EndRow + 1,
                                                            referredArea.EndColumn + 1)
                                                    .IntersectionWithUsedDataRange(null))
                    .Where(range => range != null)
                    .SelectMany(range => range.GetCells());

                foreach (IRange rangeToEnumerate in rangesToEnumerate)
                {
                    yield return rangeToEnumerate;
                }
            }
        }

        public System.Collections.Generic.IEnumerable<IRange> DirectPrecedentsByString
        {
            get
            {
                //this is a best effort attempt to show the precedents in a formula
                //for formulas that cross multiple sheets, named formulas or formulas
                //that reference external sheets, the references may not show
                if (HasFormula)
                {
                    // Addresses already yielded, kept so that a reference repeated in the formula,
                    // as in =A1+A1, produces A1 only once. Lookup is a linear List search.
                    List<string> seenPrecedents = new List<string>();
                    // Extracts reference-like substrings from the formula text by pattern, rather
                    // than asking the library for its parsed precedents.
                    MatchCollection collection = AddressParser.GetInternalCellRangeReferences(Formula.ToString());
                    foreach (Match match in collection)
                    {
                        // Tries the address at workbook level first, which handles sheet-qualified
                        // text. If that returns null, it is resolved against this cell's own
                        // worksheet.
                        IRange syntheticRange = Workbook.GetRangeByAddress(match.Value);
                        if (syntheticRange == null)
                        {
                            syntheticRange = Worksheet.GetRange(match.Value);                           
                        }

                        foreach (IRange range in syntheticRange.GetCells())
                        {
                            // The key is absolute and includes the worksheet name, so identically
                            // addressed cells on different sheets count as distinct.
                            string cellAddress = range.GetAddress(true, true, false, true);
                            if (!seenPrecedents.Contains(cellAddress))
                            {
                                seenPrecedents.Add(cellAddress);
                                yield return range;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 1x1 library range at this cell and takes its full column. EntireRow below does
        /// the same for the row.
        /// </summary>
        public IRange EntireColumn => new Range(Self.Worksheet.Cells.CreateRange(Self.Row, Self.Column, 1, 1).EntireColumn);

        public IRange EntireRow => new Range(Self.Worksheet.Cells.CreateRange(Self.Row, Self.Column, 1, 1).EntireRow);

        /// <summary>
        /// Runs from row 1 down to the row of the sheet's last cell, in this cell's column only.
        /// </summary>
        public IRange EntireUsedColumn => Worksheet.GetRange(1, Column, Worksheet.GetLastCell().Row, Column);

        /// <summary>
        /// Runs from column 1 across to the column of the sheet's last cell, in this cell's row
        /// only.
        /// </summary>
        public IRange EntireUsedRow => Worksheet.GetRange(Row, 1, Row, Worksheet.GetLastCell().Column);

        public IRange MergeArea
        {
            get
            {
                // The library returns null when the cell is not part of a merged area, and this
                // property then returns null too.
                Cells.Range asposeMergedRange = Self.GetMergedRange();
                return asposeMergedRange == null ? null : Worksheet.GetRange(asposeMergedRange.Address);
            }
        }

        /// <summary>
        /// Read-only style snapshot used by the font getters. The setters fetch their own style so
        /// they can write it back.
        /// </summary>
        private Cells.Style Style => Self.GetStyle(false);

        public object Formula
        {
            get => Self.Formula;
            // A null value is passed through as null. Anything else is stored as its ToString
            // text.
            set => Self.Formula = value?.ToString();
        }

        public bool FontBold
        {
            get => Style.Font.IsBold;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                style.Font.IsBold = value;
                Self.SetStyle(style);
            }
        }

        /// <summary>
        /// Reads the display style rather than the stored style used by FontColor.
        /// </summary>
        public Color DisplayFormatFontColor => Self.GetDisplayStyle().Font.Color;

        public bool FontItalic
        {
            get => Style.Font.IsItalic;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                style.Font.IsItalic = value;
                Self.SetStyle(style);
            }
        }

        public bool FontUnderline
        {
            // Any underline kind other than None counts as true.
            get => Style.Font.Underline != FontUnderlineType.None;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                // True always writes a single underline, so a cell that had another underline kind
                // becomes single after a round trip through this property.
                style.Font.Underline = value ? FontUnderlineType.Single : FontUnderlineType.None;
                Self.SetStyle(style);
            }
        }

        public Color FontColor
        {
            get => Style.Font.Color;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                style.Font.Color = value;
                Self.SetStyle(style);
            }
        }

        public double FontSize
        {
            // DoubleSize keeps fractional point sizes such as 10.5, which an integer size would
            // lose.
            get => Style.Font.DoubleSize;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                style.Font.DoubleSize = value;
                Self.SetStyle(style);
            }
        }

        public string FontStyle
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public bool HasArray
        {
            get => Self.IsArrayFormula;
        }

        public bool HasDynamicArray => Self.IsDynamicArrayFormula;

        public bool HasError => Self.IsErrorValue;

        public bool HasFormula => Self.IsFormula;

        [Obsolete("Use hidden from the Worksheet level instead")]
        public bool Hidden
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public XlHorizontalAlignment HorizontalAlignment
        {
            // Library alignment kinds with no interface counterpart are reported as General.
            get => Self.GetStyle(false).HorizontalAlignment switch
            {
                TextAlignmentType.Left => XlHorizontalAlignment.Left,
                TextAlignmentType.Right => XlHorizontalAlignment.Right,
                TextAlignmentType.Center => XlHorizontalAlignment.Center,
                TextAlignmentType.Fill => XlHorizontalAlignment.Fill,
                TextAlignmentType.Distributed => XlHorizontalAlignment.Distributed,
                TextAlignmentType.CenterAcross => XlHorizontalAlignment.AcrossSelection,
                TextAlignmentType.Justify => XlHorizontalAlignment.Justify,
                _ => XlHorizontalAlignment.General,
            };
            set
            {
                Cells.Style style = Self.GetStyle(false);

                // Interface values not listed here leave the alignment unchanged, although the
                // style is still written back.
                switch (value)
                {
                    case XlHorizontalAlignment.Left:
                        style.HorizontalAlignment = TextAlignmentType.Left;
                        break;
                    case XlHorizontalAlignment.Right:
                        style.HorizontalAlignment = TextAlignmentType.Right;
                        break;
                    case XlHorizontalAlignment.Center:
                        style.HorizontalAlignment = TextAlignmentType.Center;
                        break;
                    case XlHorizontalAlignment.Fill:
                        style.HorizontalAlignment = TextAlignmentType.Fill;
                        break;
                    case XlHorizontalAlignment.Distributed:
                        style.HorizontalAlignment = TextAlignmentType.Distributed;
                        break;
                    case XlHorizontalAlignment.AcrossSelection:
                        style.HorizontalAlignment = TextAlignmentType.CenterAcross;
                        break;
                    case XlHorizontalAlignment.Justify:
                        style.HorizontalAlignment = TextAlignmentType.Justify;
                        break;
                    case XlHorizontalAlignment.General:
                        style.HorizontalAlignment = TextAlignmentType.General;
                        break;
                }

                Self.SetStyle(style);
            }
        }

        public Uri Hyperlink
        {
            get
            {
                // Finds the first hyperlink whose 0-based area bounds include this cell. A link
                // spanning a larger area counts. A null or empty address means the cell has no
                // link.
                if (string.IsNullOrEmpty(Self.Worksheet.Hyperlinks.Find(h => h.Area.StartRow <= Self.Row && Self.Row <= h.Area.EndRow && h.Area.StartColumn <= Self.Column && Self.Column <= h.Area.EndColumn)?.Address))
                {
                    return null;
                }
                else
                {
                    // RelativeOrAbsolute lets both web addresses and relative references parse
                    // without throwing.
                    return new Uri(Self.Worksheet.Hyperlinks.Find(h => h.Area.StartRow <= Self.Row && Self.Row <= h.Area.EndRow && h.Area.StartColumn <= Self.Column && Self.Column <= h.Area.EndColumn)?.Address, UriKind.RelativeOrAbsolute);
                }
            }
            set
            {
                // Deletes every hyperlink covering the cell before adding the new one. A link over
                // a wider area is removed as a whole, not just at this cell.
                Self.Worksheet.Hyperlinks.FindAll(h => h.Area.StartRow <= Self.Row && Self.Row <= h.Area.EndRow && h.Area.StartColumn <= Self.Column && Self.Column <= h.Area.EndColumn)?.ForEach(h => h.Delete());
                // Absolute URIs are stored in their normalized AbsoluteUri form. Relative ones
                // keep the exact text given.
                AddHyperlink(value.IsAbsoluteUri ? value.AbsoluteUri : value.OriginalString);
            }
        }

        /// <summary>
        /// True only when the stored value is null. A cell holding a formula whose value is null
        /// also counts.
        /// </summary>
        public bool IsNull => Self.Value == null;

        public Color InteriorColor
        {
            get
            {
                Cells.Style style = Self.GetStyle(false);
                // Solid fills keep their colour in ForegroundColor. With a pattern,
                // ForegroundColor is the pattern colour, so the fill underneath is read from
                // BackgroundColor. The None pattern also reads ForegroundColor.
                return style.Pattern == BackgroundType.Solid || style.Pattern == BackgroundType.None
                    ? style.ForegroundColor
                    : style.BackgroundColor;
            }
            set
            {
                Cells.Style style = Self.GetStyle(false);

                // A cell with no fill is switched to Solid so the colour becomes visible. A
                // patterned cell keeps its pattern and only its background colour changes.
                if (style.Pattern == BackgroundType.Solid || style.Pattern == BackgroundType.None)
                {
                    style.Pattern = BackgroundType.Solid;
                    style.ForegroundColor = value;
                }
                else
                {
                    style.BackgroundColor = value;
                }

                Self.SetStyle(style);
            }
        }

        public Color DisplayFormatInteriorColor
        {
            get
            {
                Cells.Style style = Self.GetDisplayStyle();
                // Same solid-versus-pattern rule as InteriorColor, applied to the display style.
                return style.Pattern == BackgroundType.Solid || style.Pattern == BackgroundType.None
                    ? style.ForegroundColor
                    : style.BackgroundColor;
            }
        }

        public int IndentLevel
        {
            get => Self.GetStyle(false).IndentLevel;
            set
            {
                Cells.Style style = Self.GetStyle(false);
                style.IndentLevel = value;
                Self.SetStyle(style);
            }
        }

        public double Left
        {
            get
            {
                // Adds up the on-screen pixel widths of every column to the left of this one. For
                // example, Column 3 sums library columns 1 and 0, while Column 1 gives 0.
                int leftPx = 0;
                for (int i = Column - 1; i >= 1; i--)
                {
                    leftPx += Self.Worksheet.Cells.GetViewColumnWidthPixel(i - 1);
                }
                return leftPx;
            }
        }

        public IName Name { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// The cell one column to the right, found through the worksheet with 1-based indices.
        /// </summary>
        public IRange Next { get => Worksheet.GetCell(Row, Column + 1); }

        public IRange Precedents => throw new NotImplementedException();

        public System.Collections.Generic.IEnumerable<IRange> PrecedentsByString => throw new NotImplementedException();

        /// <summary>
        /// Returns null at column 1 instead of asking for column 0.
        /// </summary>
        public IRange Previous { get { int nextColumn = Column - 1; return nextColumn > 0 ? Worksheet.GetCell(Row, nextColumn) : null; } }

        /// <summary>
        /// Converts the library's 0-based row to the interface's 1-based row.
        /// </summary>
        public int Row => Self.Row + 1;

        public IRange Rows => throw new NotImplementedException();

        public System.Collections.Generic.IEnumerable<IRange> EnumerableRows { get { yield return this; } }

        public int RowOutlineLevel
        {
            get => Self.Worksheet.Cells.GetGroupedRowOutlineLevel(Self.Row);
            set => throw new NotSupportedException();
        }

        public double Top
        {
            get
            {
                // Adds up the pixel heights of all rows above this one. For example, Row 4 sums
                // library rows 2, 1 and 0.
                int topPx = 0;
                for (int i = Row - 1; i >= 1; i--)
                {
                    topPx += Self.Worksheet.Cells.GetRowHeightPixel(i - 1);
                }
                return topPx;
            }
        }

        public object Value
        {
            get => Self.Value;
            set => Self.Value = value;
        }

        public object ValueInCurrencyOrDateFormat
        {
            // Returns text formatted by the cell's style, such as a date or currency string. The
            // setter stores the raw value, so writing then reading can give different types.
            get => Self.GetStringValue(CellValueFormatStrategy.CellStyle);
            set => Self.Value = value;
        }

        public IWorkbook Workbook => new Workbook(Self.Worksheet.Workbook);

        public IWorksheet Worksheet => new Worksheet(Self.Worksheet);

        public IComment Comment => AsposeComment != null ? new Comment(AsposeComment, this) : null;


        public double RowHeight
        {
            // Reads the height of the whole row containing this cell. Setting it changes every
            // cell in that row.
            get => Self.Worksheet.Cells.GetRowHeight(Self.Row);
            set => Self.Worksheet.Cells.SetRowHeight(Self.Row, value);
        }

        public double ColumnWidth
        {
            // The width applies to the entire column, as with RowHeight.
            get => Self.Worksheet.Cells.GetColumnWidth(Self.Column);
            set => Self.Worksheet.Cells.SetColumnWidth(Self.Column, value);
        }

        public object NumberFormat
        {
            get
            {
                // The custom format string stored in the style.
                string numberFormat = Self.GetStyle(false).Custom;
                // Matches the format in which the parentheses of (#,##0.0) are preceded by
                // backslashes. Such text is rewritten to the plain form, so callers see one
                // spelling of this negative-number format.
                Regex escapedNegativeFormat = new Regex("\\\\\\(#,##0\\.0\\\\\\)");
                string plainNegativeFormat = "(#,##0.0)";
                if (escapedNegativeFormat.IsMatch(numberFormat))
                {
                    numberFormat = escapedNegativeFormat.Replace(numberFormat, plainNegativeFormat);
                }
                return numberFormat;
            }
            set
            {
                Cells.Style style = Self.GetStyle(false);
                // Stores the value's text as the custom format, so null is not accepted.
                style.Custom = value.ToString();
                Self.SetStyle(style);
            }
        }

        public int RowsCount => 1;

        public int ColumnsCount => 1;

        public bool HasFormatConditions
        {
            get
            {
                // A null array and an empty array both mean no conditional formatting applies.
                FormatConditionCollection[] conditions = Self.GetFormatConditions();

                return conditions != null && conditions.Length > 0;
            }
        }

        public int GroupLevel => throw new NotImplementedException();

        public bool IsHidden { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public void Activate()
        {
            // The worksheet is activated first, then the active cell is set by its relative
            // address, such as B3.
            Worksheet.Activate();
            Self.Worksheet.ActiveCell = GetAddress(false, false);
        }

        public void AddComment(object comment)
        {
            // Adds a new comment at the cell's 0-based position and writes the text to the entry
            // at the returned index.
            int newCommentIndex = Self.Worksheet.Comments.Add(Self.Row, Self.Column);
            Self.Worksheet.Comments[newCommentIndex].Note = comment.ToString();
        }

        public void AddCommentWithHeader(object header, object body)
        {
            int newCommentIndex = Self.Worksheet.Comments.Add(Self.Row, Self.Column);
            string headerString = header.ToString();
            string bodyString = body.ToString();
            // Writes an HTML note: the bold header, a line break, then the body.
            Self.Worksheet.Comments[newCommentIndex].HtmlNote = $"<b>{headerString}</b><br>" + bodyString;
            // Runs after the comment exists, so the CommentBackgroundColor setter finds it through
            // AsposeComment and applies the colour.
            CommentBackgroundColor = XlInterface.Constants.ColorLibrary.CommentColor;
        }

        /// <summary>
        /// Shared builder for the public conditional-format methods. Each call adds a new
        /// formatting collection that covers only this cell.
        /// </summary>
        private IFormatCondition AddConditionalFormat(
            XlInterface.FormatConditionType type,
            FormatConditionOperator? op,
            string formula1,
            string formula2 = null,
            string text = null)
        {
            int formatConditionIndex = Self.Worksheet.ConditionalFormattings.Add();
            FormatConditionCollection formatConditions = Self.Worksheet.ConditionalFormattings[formatConditionIndex];
            // The area uses the 0-based Self row and column for both its start and end.
            CellArea area = CellArea.CreateCellArea(Self.Row, Self.Column, Self.Row, Self.Column);
            formatConditions.AddArea(area);
            // With an operator, type, operator and both formulas go to the library in one call.
            // Without one, only the type is passed and the formulas and text are assigned
            // afterwards.
            if (op.HasValue)
            {
                int asposeIndex = formatConditions.AddCondition(type.ToAspose(),
                                                                op.Value.ToAspose(),
                                                                formula1,
                                                                formula2);

                return new FormatCondition(formatConditions[asposeIndex]);
            }
            else
            {
                int asposeIndex = formatConditions.AddCondition(type.ToAspose());
                Cells.FormatCondition format = formatConditions[asposeIndex];
                format.Formula1 = formula1;

                // Formula2 and Text are set only when supplied, so the library's defaults remain
                // otherwise.
                if (formula2 != null)
                {
                    format.Formula2 = formula2;
                }
                if (text != null)
                {
                    format.Text = text;
                }
                return new FormatCondition(format);
            }
        }

        public IFormatCondition AddFormatConditionExpression(string formula)
        {
            // Passes default for the nullable operator, which is null, so the builder takes the
            // no-operator branch and stores the formula as Formula1.
            return AddConditionalFormat(
                    XlInterface.FormatConditionType.Expression,
                    default,
                    formula);
        }

        public IFormatCondition AddFormatCondition(
            XlInterface.FormatConditionType type,
            FormatConditionOperator? op,
            string formula1,
            string formula2)
        {
            return AddConditionalFormat(
                    type,
                    op,
                    formula1,
                    formula2);
        }

        public void AddHyperlink(string address, string screenTip = null, string textToDisplay = null)
        {
            // For a single cell, Resize(1,1) is the cell itself and Offset(0,0) is too, so the
            // start and end addresses match. Note the argument order: the display text comes
            // before the screen tip.
            Self.Worksheet.Hyperlinks.Add(Resize(1, 1).GetAddress(false, false),
                                          Resize(1, 1).Offset(RowsCount - 1, ColumnsCount - 1).GetAddress(false, false),
                                          address,
                                          textToDisplay,
                                          screenTip);
        }

        public void AddNameToWorkbookScope(string name, bool overrideExistingName = false)
        {
            // Delegates to the workbook, which registers this cell under the name.
            // overrideExistingName is passed through unchanged.
            Workbook.AddName(name, this, overrideExistingName);
        }

        public void AddNameToWorksheetScope(string name)
        {
            // Creating the name as "SheetName!name" scopes it to this cell's worksheet rather than
            // to the workbook.
            Self.Worksheet.Cells.CreateRange(GetAddress(false, false)).Name = Worksheet.Name + "!" + name;
        }

        /// <summary>
        /// Chooses an author in this order: the collection's current person, then an existing
        /// author named after the workbook's Author property, then a newly added author with that
        /// name.
        /// </summary>
        public void AddThreadedComment(object comment)
        {
            Cells.ThreadedCommentAuthorCollection threadedCommentAuthors = Self.Worksheet.Workbook.Worksheets.ThreadedCommentAuthors;
            Cells.ThreadedCommentAuthor threadedCommentAuthor = threadedCommentAuthors.CurrentPerson;
            string authorName = Self.Worksheet.Workbook.Worksheets.BuiltInDocumentProperties.Author;

            if (threadedCommentAuthor == null)
            {
                if (threadedCommentAuthors[authorName] == null)
                {
                    // A new author gets a fresh GUID string as its identifier.
                    Guid appId = Guid.NewGuid();
                    int newAuthorIndex = threadedCommentAuthors.Add(authorName, appId.ToString(), "lanvora");
                    threadedCommentAuthor = threadedCommentAuthors[newAuthorIndex];
                }
                else
                {
                    threadedCommentAuthor = threadedCommentAuthors[authorName];
                }
            }

            Self.Worksheet.Comments.AddThreadedComment(Self.Row, Self.Column, comment.ToString(), threadedCommentAuthor);
        }

        /// <summary>
        /// Registers the named author if they are not yet known, then attaches the comment under
        /// that author.
        /// </summary>
        public void AddThreadedComment(string comment, string authorName)
        {
            Cells.ThreadedCommentAuthorCollection threadedCommentAuthors = Self.Worksheet.Workbook.Worksheets.ThreadedCommentAuthors;

            if (threadedCommentAuthors[authorName] == null)
            {
                threadedCommentAuthors.Add(authorName, Guid.NewGuid().ToString(), "lanvora");
            }

            Self.Worksheet.Comments.AddThreadedComment(Self.Row, Self.Column, comment, threadedCommentAuthors[authorName]);
        }

        /// <summary>
        /// Copies only the note text and author name from the given comment. Other details of the
        /// source comment are not carried over.
        /// </summary>
        public void InsertThreadedComment(IThreadedComment threadedComment)
        {
            //register the author if it is new
            Cells.ThreadedCommentAuthorCollection threadedCommentAuthors = Self.Worksheet.Workbook.Worksheets.ThreadedCommentAuthors;
            if (threadedCommentAuthors[threadedComment.Author.Name] == null)
            {
                threadedCommentAuthors.Add(threadedComment.Author.Name, Guid.NewGuid().ToString(), "lanvora");
            }

            Self.Worksheet.Comments.AddThreadedComment(Self.Row, Self.Column,
                threadedComment.Notes.ToString(), threadedCommentAuthors[threadedComment.Author.Name]);
        }

        /// <summary>
        /// Eagerly wraps each library threaded comment at this cell, returning a new list on each
        /// call.
        /// </summary>
        public List<IThreadedComment> GetThreadedComments()
        {
            List<Cells.ThreadedComment> threadedComments = Self.Worksheet.Comments.GetThreadedComments(Self.Row, Self.Column).ToList();
            List<IThreadedComment> iThreadedComments = new List<IThreadedComment>();
            foreach (Cells.ThreadedComment threadedComment in threadedComments)
            {
                iThreadedComments.Add(new ThreadedComment(threadedComment));
            }

            return iThreadedComments;
        }

        /// <summary>
        /// Adds a new list validation covering only this cell. Formula1 holds the list source.
        /// Calling it again adds another validation instead of replacing the first.
        /// </summary>
        public void AddValidationList(string formula)
        {
            ValidationCollection validations = Self.Worksheet.Validations;

            CellArea ca = new CellArea
            {
                StartRow = Self.Row,
                StartColumn = Self.Column,
                EndRow = Self.Row,
                EndColumn = Self.Column
            };

            int index = validations.Add(ca);

            Validation validation = validations[index];

            validation.Type = ValidationType.List;
            validation.Formula1 = formula;
        }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorder(BorderIndex index,
                                LineStyle style = LineStyle.xlContinuous,
                                Weight weight = Weight.xlThin,
                                Color? color = null)
        {
            // Converts the old style/weight pair into a single library border type. For example,
            // xlContinuous with xlThin gives Thin.
            CellBorderType type = GetCellBorderType(style, weight);
            // Searches for the LineWeightStyle keys that map to that type and applies each match.
            // If no key matches, no border is drawn.
            foreach (KeyValuePair<LineWeightStyle, CellBorderType> borderType in Border.StyleBorders)
            {
                if (borderType.Value == type)
                {
                    ApplyBorder(index, borderType.Key, color);
                }
            }
        }

        public void ApplyBorder(BorderIndex index,
                                LineWeightStyle lineWeightStyle,
                                Color? color)
        {
            Cells.Style style = Self.GetStyle(false);

            // Looking up an index missing from BorderIndexes throws KeyNotFoundException, as the
            // dictionary indexer does.
            Aspose.Cells.Border border = style.Borders[BorderIndexes[index]];
            border.LineStyle = Border.StyleBorders[lineWeightStyle];
            // A null colour gives black.
            border.Color = color == null ? Color.Black : (Color)color;

            Self.SetStyle(style);
        }

        /// <summary>
        /// Turns a line style and weight into one library border type. The combinations handled are
        /// listed below, and any other pair throws ArgumentException.
        /// </summary>
        internal CellBorderType GetCellBorderType(LineStyle style = LineStyle.xlContinuous,
                                                 Weight weight = Weight.xlThin)
        {
            // No line wins over any weight, so xlLineStyleNone with xlThick still gives None.
            if (style == LineStyle.xlLineStyleNone)
            {
                return CellBorderType.None;
            }
            if (weight == Weight.xlThin)
            {
                switch (style)
                {
                    case LineStyle.xlContinuous:
                        return CellBorderType.Thin;
                    case LineStyle.xlDash:
                        return CellBorderType.Dashed;
                    case LineStyle.xlDashDot:
                        return CellBorderType.DashDot;
                    case LineStyle.xlDashDotDot:
                        return CellBorderType.DashDotDot;
                    case LineStyle.xlDouble:
                        return CellBorderType.Double;
                    case LineStyle.xlSlantDashDot:
                        return CellBorderType.SlantedDashDot;
                    case LineStyle.xlLineStyleNone:
                        return CellBorderType.None;
                    case LineStyle.xlDot:
                        return CellBorderType.Dotted;
                }
            }
            else if (weight == Weight.xlMedium)
            {
                // Medium weight supports only continuous and the three dash styles. For example,
                // xlDot with xlMedium falls through to the exception.
                switch (style)
                {
                    case LineStyle.xlContinuous:
                        return CellBorderType.Medium;
                    case LineStyle.xlDash:
                        return CellBorderType.MediumDashed;
                    case LineStyle.xlDashDot:
                        return CellBorderType.MediumDashDot;
                    case LineStyle.xlDashDotDot:
                        return CellBorderType.MediumDashDotDot;
                }
            }
            else if (weight == Weight.xlHairline)
            {
                // Hairline and thick weights ignore the line style entirely.
                return CellBorderType.Hair;
            }

            else if (weight == Weight.xlThick)
            {
                return CellBorderType.Thick;
            }

            throw new ArgumentException($"LineStyle of {style} and weight {weight} is not supported");
        }

        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        public void ApplyBorders(BorderIndex[] indexes,
                                LineStyle style = LineStyle.xlContinuous,
                                Weight weight = Weight.xlThin,
                                Color? color = null)
        {
            // Each index goes through the obsolete single-border path in order, converting the
            // style again each time.
            foreach (BorderIndex borderIndex in indexes)
            {
                ApplyBorder(borderIndex, style, weight, color);
            }
        }

        public void ApplyBorders(BorderIndex[] indexes,
                                LineWeightStyle lineWeightStyle,
                                Color? color = null)
        {
            // Applies the same weight/style and colour to every index given. Each call fetches and
            // writes the style again.
            foreach (BorderIndex borderIndex in indexes)
            {
                ApplyBorder(borderIndex, lineWeightStyle, color);
            }
        }

        public void ApplyBorders(IRange source)
        {
            throw new NotImplementedException();
        }

        public void ApplyInteriorPattern(InteriorPattern type, Color color)
        {
            Cells.Style style = Self.GetStyle(false);

            // Converted before the style is changed, so an unsupported pattern throws with the
            // cell untouched.
            var bgType = GetAsposeBackgroundType(type);

            // A solid fill's colour is in ForegroundColor. It is moved to BackgroundColor so it
            // stays as the fill behind the new pattern, which InteriorColor then reads.
            if (style.Pattern == BackgroundType.Solid)
            {
                style.BackgroundColor = style.ForegroundColor;
            }

            style.Pattern = bgType;
            // After this step ForegroundColor holds the pattern's colour, not the fill.
            style.ForegroundColor = color;

            Self.SetStyle(style);
        }

        private BackgroundType GetAsposeBackgroundType(InteriorPattern type)
        {
            // Translates interface pattern names to library background types. Any pattern not
            // listed, including Solid or None, raises NotSupportedException.
            switch (type)
            {
                case InteriorPattern.xlSemiGray75:
                    return BackgroundType.ThickDiagonalCrosshatch;

                case InteriorPattern.xlCrissCross:
                    return BackgroundType.ThinDiagonalCrosshatch;

                case InteriorPattern.xlLightUp:
                    return BackgroundType.ThinDiagonalStripe;

                case InteriorPattern.xlGrid:
                    return BackgroundType.ThinHorizontalCrosshatch;

                case InteriorPattern.xlLightHorizontal:
                    return BackgroundType.ThinHorizontalStripe;

                case InteriorPattern.xlLightDown:
                    return BackgroundType.ThinReverseDiagonalStripe;

                case InteriorPattern.xlLightVertical:
                    return BackgroundType.ThinVerticalStripe;

                case InteriorPattern.xlVertical:
                    return BackgroundType.VerticalStripe;

                case InteriorPattern.xlHorizontal:
                    return BackgroundType.HorizontalStripe;

                case InteriorPattern.xlUp:
                    return BackgroundType.DiagonalStripe;

                case InteriorPattern.xlChecker:
                    return BackgroundType.DiagonalCrosshatch;

                case InteriorPattern.xlGray8:
                    return BackgroundType.Gray6;

                case InteriorPattern.xlGray16:
                    return BackgroundType.Gray12;

                case InteriorPattern.xlGray25:
                    return BackgroundType.Gray25;

                case InteriorPattern.xlGray50:
                    return BackgroundType.Gray50;

                case InteriorPattern.xlGray75:
                    return BackgroundType.Gray75;

                default:
                    throw new NotSupportedException($"The background type of ${type.ToString()} is not implemented in this method");
            }
        }

        public void AutoFit()
        {
            // Auto-fits the whole row, then the whole column, that contain this cell. Other cells
            // in them are affected too.
            Self.Worksheet.AutoFitRow(Self.Row);
            Self.Worksheet.AutoFitColumn(Self.Column);
        }

        public void Calculate()
        {
            // IgnoreError is set so the calculation continues past errors instead of raising them.
            CalculationOptions calcOpt = new CalculationOptions() { IgnoreError = true };
            Self.Calculate(calcOpt);
        }

        public IRange ChangeColumns(int startColumnIndex, int endColumnIndex)
        {
            // Returns a range in this cell's row spanning the given 1-based columns.
            return Worksheet.GetRange(Row, startColumnIndex, Row, endColumnIndex);
        }

        public IRange ChangeColumns(int columnIndex)
        {
            return Worksheet.GetCell(Row, columnIndex);
        }

        public IRange ChangeRows(int startRowIndex, int endRowIndex)
        {
            // Returns a range in this cell's column spanning the given 1-based rows.
            return Worksheet.GetRange(startRowIndex, Column, endRowIndex, Column);
        }

        public IRange ChangeRows(int rowIndex)
        {
            return Worksheet.GetCell(rowIndex, Column);
        }

        public void ClearContents(bool usePutValue = false)
        {
            // By default only this cell's single-cell area is cleared through the worksheet.
            // PutValue(null) is the alternative when requested.
            if (usePutValue)
            {
                Self.PutValue(null); //PutValue is designed to empty a cell - might cause problems elsewhere so use sparingly
            }
            else
            {
                Self.Worksheet.Cells.ClearContents(Self.Row, Self.Column, Self.Row, Self.Column);
            }
        }

        public void Copy()
        {
            throw new NotImplementedException();
        }

        public void CopyFormats(Cell sourceCell)
        {
            // Copies the source cell's entire style object. Grouping and row/column sizes are left
            // alone; DuplicateFormattingToCell handles those.
            Self.SetStyle(sourceCell.Self.GetStyle(false));
        }

        public void Cut() //requires no destination range. Must only be used for immediate pasting.Neither of these restrictions are possible with Aspose
                          //https://reference.aspose.com/cells/cpp/class-aspose_1_1_cells_1_1_cell.html#a901606240e0bd426e1d0ab06d822458e
        {
            throw new NotImplementedException();
        }

        public void Cut(IRange pasteRange, XlInterface.Direction direction)
        {
            CutPasteDirection cpd;

            // Only xlToRight and xlDown have cut-and-insert counterparts. Every other direction
            // throws.
            switch (direction)
            {
                case Direction.xlToRight:
                    cpd = CutPasteDirection.ToRight;
                    break;

                case Direction.xlDown:
                    cpd = CutPasteDirection.Down;
                    break;

                default:
                    throw new ArgumentException("direction must be \"Down\" or \"Right\"");
            }

            Cut(pasteRange, cpd);
        }

        public void Cut(IRange destinationRange, CutPasteDirection direction)
        {
            ShiftType destinationShiftDirection;
            switch (direction)
            {
                case CutPasteDirection.Down:
                    destinationShiftDirection = ShiftType.Down;
                    break;

                case CutPasteDirection.ToRight:
                    destinationShiftDirection = ShiftType.Right;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, "Invalid CutPasteDirection");
            }

            // The source is this cell's absolute address without a sheet name, resolved on this
            // cell's own worksheet.
            Cells.Range sourceRange = Self.Worksheet.Cells.CreateRange(GetAddress(true, true, false, false));
            Range destinationWrapper = destinationRange as Range;
            // The destination sheet comes from a Range wrapper or, failing that, from a Cell cast.
            // Any other IRange type makes the cast throw.
            Cells.Worksheet destinationSheet = destinationWrapper != null
                ? destinationWrapper.Self.Worksheet
                : ((Cell)destinationRange).Self.Worksheet;
            // Destination Row and Column are 1-based and are reduced to 0-based. Existing cells at
            // the target shift down or right to make room.
            destinationSheet.Cells.InsertCutCells(sourceRange, destinationRange.Row - 1, destinationRange.Column - 1, destinationShiftDirection);
        }

        public void Cut(IRange destinationRange)
        {
            // Moves the cell's contents within this cell's own worksheet to the destination's
            // position, converted to 0-based, without shifting other cells.
            CellArea source = CellArea.CreateCellArea(Self.Row, Self.Column, Self.Row, Self.Column);
            Self.Worksheet.Cells.MoveRange(source, destinationRange.Row - 1, destinationRange.Column - 1);
        }

        public void Copy(IRange destination)
        {
            // For a Range destination, the destination's library range copies from a library range
            // built at this cell's address.
            if (destination is Range range)
            {
                var asposeRangeTarget = Self.Worksheet.Cells.CreateRange(this.GetAddress(true, true, false, false));
                range.Self.Copy(asposeRangeTarget);
            }
            else //just assume Cell
            {
                // Any destination other than Range is cast to Cell. That cell then copies from
                // this one.
                var cell = (Aspose.Cell)destination;
                cell.Self.Copy(Self);
            }
        }

        public void Delete(Direction direction = Direction.xlUp)
        {
            ShiftType shiftType;
            // Only shifting up or left is allowed. Any other direction throws before anything
            // changes.
            if (direction == Direction.xlUp)
            {
                shiftType = ShiftType.Up;
            }
            else if (direction == Direction.xlToLeft)
            {
                shiftType = ShiftType.Left;
            }
            else
            {
                throw new ArgumentException("You can only set shift direction to Up or Left");
            }

            // The range is resolved on the worksheet found by name in the workbook, and only its
            // first row and column are used for a one-cell delete.
            Cells.Range r = Self.Worksheet.Workbook.Worksheets[Worksheet.Name].Cells.CreateRange(GetAddress(true, true, false, false));
            Self.Worksheet.Cells.DeleteRange(r.FirstRow, r.FirstColumn, r.FirstRow, r.FirstColumn, shiftType);
        }

        public void DeleteComment()
        {
            Self.Worksheet.Comments.RemoveAt(Self.Row, Self.Column);
        }

        public void DeleteFormatConditions()
        {
            ConditionalFormattingCollection conditions = Self.Worksheet.ConditionalFormattings;

            // RemoveArea is only called when at least one conditional formatting exists. It
            // removes formatting from this 1x1 area.
            if (conditions.Any())
            {
                conditions.RemoveArea(Self.Row, Self.Column, RowsCount, ColumnsCount);
            }
        }

        public void DuplicateFormatting(IRange targetCell, bool honourGrouping, bool honourRowColumnDimensions)
        {
            if (targetCell is Range range)
            {
                // Each element of the Range is cast to Cell, so an element of another type throws
                // InvalidCastException.
                foreach (Cell cell in range.GetCells())
                {
                    DuplicateFormattingToCell(cell, honourGrouping, honourRowColumnDimensions);
                }
            }
            //just assume it's an asposecell then
            else if (targetCell is Cell)
            {
                DuplicateFormattingToCell(targetCell as Cell, honourGrouping, honourRowColumnDimensions);
            }
            else
            {
                throw new ArgumentException($"Aspose formats can only be duplicated to Aspoce cells");
            }
        }

        public void DuplicateFormattingToCell(Cell targetCell, bool honourGrouping, bool honourRowColumnDimensions)
        {
            // The style is written to the target only when it differs from the target's current
            // style.
            Cells.Style style = Self.GetStyle(false);

            if (!style.Equals(targetCell.Self.GetStyle()))
            {
                targetCell.Self.SetStyle(style);
            }

            if (honourGrouping)
            {
                // Groups the target's row or column only when the source is grouped and the target
                // is not grouped at all. Existing target grouping is left alone.
                if (RowOutlineLevel > 0 && targetCell.RowOutlineLevel == 0)
                {
                    targetCell.Worksheet.GroupRow(targetCell.Row);
                }

                if (ColumnOutlineLevel > 0 && targetCell.ColumnOutlineLevel == 0)
                {
                    targetCell.Worksheet.GroupColumn(targetCell.Column);
                }
            }

            // Copies row height and column width, so the whole target row and column are resized.
            if (honourRowColumnDimensions)
            {
                targetCell.RowHeight = RowHeight;
                targetCell.ColumnWidth = ColumnWidth;
            }
        }

        public System.Collections.Generic.IEnumerable<IRange> EnumerableIntersection(IRange otherRange) => throw new NotImplementedException();

        public object FillDown() => throw new NotImplementedException();

        /// <summary>
        /// Delegates the comparison to FormattingDiff.
        /// </summary>
        public bool FormattingEquals(Cell compareCell) => FormattingDiff.AreEqual(this, compareCell);

        public void FreezePanes(bool freeze)
        {
            if (freeze)
            {
                // Uses the 0-based position as the freeze point and as the counts. For example,
                // cell C3 gives (2,2,2,2), which freezes the two rows above and the two columns to
                // the left.
                Self.Worksheet.FreezePanes(Self.Row, Self.Column, Self.Row, Self.Column);
            }
            else
            {
                Self.Worksheet.UnFreezePanes();
            }
        }

        public string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, bool external = false, bool includeWorksheetName = false)
        {
            // Builds a 1x1 library range for the base address, then lets Helper add absolute
            // markers, sheet name or workbook name according to the flags.
            return Helper.GetAddress(Self.Worksheet.Cells.CreateRange(Self.Row, Self.Column, 1, 1).Address, Workbook.FullName, Worksheet.Name, rowAbsolute, columnAbsolute, external, includeWorksheetName);
        }

        public IRange GetBlankCells() => throw new NotImplementedException("Not supported by Aspose");

        public System.Collections.Generic.IEnumerable<IRange> GetCells() { yield return this; }

        public IRange GetConstantCells() => throw new NotImplementedException("Not supported by Aspose");

        /// <summary>
        /// A cell counts as blank only when both its value and its formula are null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRange> GetEnumerableBlankCells() { if (Value == null && Formula == null) yield return this; }

        public System.Collections.Generic.IEnumerable<IRange> GetEnumerableCommentCells() { if (HasComment()) yield return this; }

        public System.Collections.Generic.IEnumerable<IRange> GetEnumerableConstantCells() { if (Formula == null && Value != null) yield return this; }

        public System.Collections.Generic.IEnumerable<IRange> GetEnumerableErrorCells() { if (HasError) yield return this; }

        public System.Collections.Generic.IEnumerable<IRange> GetEnumerableFormulaCells() { if (HasFormula) yield return this; }

        public IRange GetErrorCells() => throw new NotImplementedException("Not supported by Aspose");

        public IRange GetFormulaCells() => throw new NotImplementedException("Not supported by Aspose");

        public void Group() => throw new NotImplementedException();

        /// <summary>
        /// A missing comment may surface as null or as KeyNotFoundException. Both give false.
        /// </summary>
        public bool HasComment() { try { return Self.Worksheet.Comments[Self.Row, Self.Column] != null; } catch (KeyNotFoundException) { return false; } }

        public bool HasDataValidation()
        {
            try
            {
                // A KeyNotFoundException from the lookup is treated as no validation.
                return Self.GetValidation() != null;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public bool HasThreadedComment()
        {
            try
            {
                // Requires an ordinary comment entry first, then at least one threaded comment at
                // the same position. A NullReferenceException during the check gives false.
                return Self.Worksheet.Comments[Self.Row, Self.Column] != null &&
                    Self.Worksheet.Comments.GetThreadedComments(Self.Row, Self.Column).Any();
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        [Obsolete("Use hide detail from the Worksheet level instead")]
        public void HideDetail()
        {
            // The library indices are 0-based, so Column - 1 and Row - 1 are the library column
            // and row. False selects the column group, true the row group.
            Self.Worksheet.Cells.HideGroupDetail(false, Column - 1);
            Self.Worksheet.Cells.HideGroupDetail(true, Row - 1);
        }

        public void InsertRange(Direction direction) => throw new NotImplementedException("Use InsertRow or InsertColumn at the Worksheet level");

        public IRange Intersection(IRange otherRange) => throw new NotImplementedException();

        /// <summary>
        /// Same test as GetEnumerableBlankCells: no value and no formula.
        /// </summary>
        public bool IsEmpty() => Value == null && Formula == null;

        public void Merge() => throw new NotImplementedException("Cannot merge a single cell");

        /// <summary>
        /// Offsets are added to the 1-based Row and Column, and the worksheet returns the resulting
        /// cell.
        /// </summary>
        public IRange Offset(int rowOffset, int columnOffset) => Worksheet.GetCell(Row + rowOffset, Column + columnOffset);

        public void Paste(bool pasteAll,
            IRange copyRange = null,
            bool pasteAllExceptBorders = false,
            bool pasteAllMergingConditionalFormats = false,
            bool pasteAllUsingSourceTheme = false,
            bool pasteColumnWidths = false,
            bool pasteComments = false,
            bool pasteFormats = false,
            bool pasteFormulas = false,
            bool pasteFormulasAndNumberFormats = false,
            bool pasteValidation = false,
            bool pasteValues = false,
            bool pasteValuesAndNumberFormats = false)
        {
            // A source range is required. Without one this throws before anything is pasted.
            if (copyRange == null)
            {
                throw new NotImplementedException("Cannot paste values in Aspose without a copyRange");
            }

            // A one-cell source is copied directly with the library's cell copy, and none of the
            // paste flags apply in this branch.
            if (copyRange.CountCells == 1)
            {
                var c = (copyRange as Cell).Self;
                Self.Copy(c);
            }
            else
            {
                // A larger source is handled by resizing this cell to the source's size and
                // passing all flags to that range's Paste. For example, a 3x2 source from Row 2,
                // Column 1 targets rows 2 to 4, columns 1 to 2.
                Resize(copyRange.RowsCount, copyRange.ColumnsCount).Paste(
            pasteAll,
            copyRange,
            pasteAllExceptBorders,
            pasteAllMergingConditionalFormats,
            pasteAllUsingSourceTheme,
            pasteColumnWidths,
            pasteComments,
            pasteFormats,
            pasteFormulas,
            pasteFormulasAndNumberFormats,
            pasteValidation,
            pasteValues,
            pasteValuesAndNumberFormats);
            }
        }

        public void Paste2() => throw new NotImplementedException();

        /// <summary>
        /// Covers all eight positions, including diagonals and the inside lines.
        /// </summary>
        public void RemoveAllBorders() => RemoveBorders(BorderIndexes.Keys.ToArray());

        public void RemoveBorders(BorderIndex[] borders)
        {
            Cells.Style style = Self.GetStyle(false);
            foreach (BorderIndex borderIndex in borders)
            {
                // Each border is cleared of both its line and its colour, and the style is written
                // back once after all of them.
                var border = style.Borders[BorderIndexes[borderIndex]];
                border.LineStyle = CellBorderType.None;
                border.Color = Color.Empty;
            }
            Self.SetStyle(style);
        }

        public void RemoveDataValidation()
        {
            // Removes only this cell's area from the validation it belongs to. Other cells under
            // the same validation keep it.
            var v = Self.GetValidation();
            if (v != null)
            {
                CellArea area = new CellArea() { StartRow = Self.Row, EndRow = Self.Row, StartColumn = Self.Column, EndColumn = Self.Column };
                v.RemoveArea(area);
            }
        }

        public void RemoveInteriorColor()
        {
            Cells.Style style = Self.GetStyle(false);
            // Only the pattern is cleared. The colours stay in the style, so InteriorColor still
            // reports the old foreground colour, and IsInteriorColorNoFill is the check for no
            // fill.
            style.Pattern = BackgroundType.None;
            Self.SetStyle(style);
        }

        public IRange Resize(int rowSize, int columnSize)
        {
            // Sizes are counts, hence the - 1. For example, Row 2, Column 3 resized to (2,4) gives
            // GetRange(2,3,3,6).
            return Worksheet.GetRange(Row, Column, Row + rowSize - 1, Column + columnSize - 1);
        }

        public void Replace(string oldText, string newText)
        {
            // The value is replaced by the string result, so a number becomes text. A null value
            // stays null.
            Value = Value?.ToString().Replace(oldText, newText);
        }

        public void Select()
        {
            // Selects only this 1x1 area, starting at the 0-based position.
            Self.Worksheet.SelectRange(Self.Row, Self.Column, 1, 1, true);
        }

        public void SetCharactersFontBold(int startCharacter, int length)
        {
            // The start and length are passed to the library's Characters unchanged, so they
            // follow its indexing.
            Self.Characters(startCharacter, length).Font.IsBold = true;
        }

        public void SetArrayFormula(string formula)
        {
            // Sets the array formula over a 1x1 area, that is, this cell alone.
            Self.SetArrayFormula(formula, 1, 1);
        }

        public void SetDynamicArrayFormula(string formula, bool calculateValue = false)
        {
            // Uses default parse options. calculateValue is passed through to the library.
            Self.SetDynamicArrayFormula(formula, new FormulaParseOptions(), calculateValue);
        }

        public void SetFormula(string formula, bool checkAddIn)
        {
            // Parses the formula with CheckAddIn set as the caller requests.
            Self.SetFormula(formula, new FormulaParseOptions { CheckAddIn = checkAddIn });
        }

        public void ShowDetail()
        {
            // Shows both the row group and the column group that contain this cell, using 0-based
            // indices. True selects the row group, as in HideDetail.
            Self.Worksheet.Cells.ShowGroupDetail(true, Self.Row);
            Self.Worksheet.Cells.ShowGroupDetail(false, Self.Column);
        }

        public void Sort(
            IRange sortField1, bool ascendingSortOrder1, bool headerInRange,
            IRange sortField2 = null, bool? ascendingSortOrder2 = null,
            IRange sortField3 = null, bool? ascendingSortOrder3 = null)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            // Produces text such as Sheet1!$A$1, using GetAddress's absolute defaults. It falls
            // back to the object's default text when no cell is wrapped.
            return Self == null ? base.ToString() : $"{Worksheet?.Name}!{GetAddress()}";
        }

        /// <summary>
        /// Ungroups just this cell's row and then its column.
        /// </summary>
        public void Ungroup() { Self.Worksheet.Cells.UngroupRows(Self.Row, Self.Row); Self.Worksheet.Cells.UngroupColumns(Self.Column, Self.Column); }

        public IRange Union(IRange otherRange) => throw new NotImplementedException();

        public void UnMerge() => throw new NotImplementedException("Cannot unmerge a single cell");

        public bool IsInteriorColorNoFill()
        {
            // A null style is treated as having a fill.
            Cells.Style style = Self.GetStyle();
            if (style == null)
            {
                return false;
            }

            return style.Pattern == BackgroundType.None;
        }
    }
}
