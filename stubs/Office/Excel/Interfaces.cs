// Stands in for the COM interfaces of Microsoft.Office.Interop.Excel (Excel's type library), with the members the
// toolkit calls. As with embedded interop types, a VARIANT property or result is typed dynamic.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Application Application { get; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Window ActiveWindow { get; }
        Range ActiveCell { get; }
        dynamic Selection { get; }
        Windows Windows { get; }
        bool DisplayAlerts { get; set; }
        bool EnableEvents { get; set; }
        bool Interactive { get; set; }
        bool ScreenUpdating { get; set; }
        bool Iteration { get; set; }
        bool Visible { get; set; }
        bool Ready { get; }
        dynamic CutCopyMode { get; set; }
        dynamic StatusBar { get; set; }
        int Hwnd { get; }
        string Version { get; }
        Core.CommandBars CommandBars { get; }
        Core.COMAddIns COMAddIns { get; }
        double CentimetersToPoints(double Centimeters);
        double InchesToPoints(double Inches);
        /// <summary>
        /// Excel's Union takes up to thirty ranges, Arg1 to Arg30. This declaration stops at Arg3,
        /// so at most three ranges can be joined in one call.
        /// </summary>
        Range Union(Range Arg1, Range Arg2, object Arg3 = null);
        /// <summary>
        /// As with Union, Excel accepts ranges up to Arg30 here, while this declaration takes at
        /// most three.
        /// </summary>
        Range Intersect(Range Arg1, Range Arg2, object Arg3 = null);
        void Calculate();
        void CalculateFull();
        void CalculateFullRebuild();
        bool CheckSpelling(string Word, object CustomDictionary = null, object IgnoreUppercase = null);
        void Goto(object Reference = null, object Scroll = null);
        /// <summary>
        /// Excel's Run passes up to thirty arguments, Arg1 to Arg30, to the macro. Here only Arg1
        /// can be given.
        /// </summary>
        dynamic Run(object Macro = null, object Arg1 = null);
        void Quit();
    }

    public interface Application : _Application, AppEvents_Event
    {
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Add(object Template = null);
        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null);
    }

    public interface _Workbook
    {
        Application Application { get; }
        dynamic Parent { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        bool ReadOnly { get; }
        bool Saved { get; set; }
        bool ProtectStructure { get; }
        bool ProtectWindows { get; }
        string Author { get; set; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        dynamic ActiveSheet { get; }
        Names Names { get; }
        Windows Windows { get; }
        dynamic BuiltinDocumentProperties { get; }
        dynamic CustomDocumentProperties { get; }
        Core.CustomXMLParts CustomXMLParts { get; }
        dynamic LinkSources(object Type = null);
        void Activate();
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
        void Save();
        void SaveAs(object Filename = null, object FileFormat = null, object Password = null,
            object WriteResPassword = null, object ReadOnlyRecommended = null, object CreateBackup = null,
            XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
        void SaveCopyAs(object Filename = null);
        void Protect(object Password = null, object Structure = null, object Windows = null);
        void Unprotect(object Password = null);
        Window NewWindow();
    }

    public interface Workbook : _Workbook
    {
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        dynamic this[object Index] { get; }
        dynamic Add(object Before = null, object After = null, object Count = null, object Type = null);
        void Copy(object Before = null, object After = null);
    }

    public interface _Worksheet
    {
        Application Application { get; }
        dynamic Parent { get; }
        string Name { get; set; }
        string CodeName { get; }
        int Index { get; }
        XlSheetVisibility Visible { get; set; }
        bool ProtectContents { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range UsedRange { get; }
        Range CircularReference { get; }
        Indexed<Range> Range { get; }
        Names Names { get; }
        Tab Tab { get; }
        PageSetup PageSetup { get; }
        Outline Outline { get; }
        dynamic ChartObjects(object Index = null);
        void Activate();
        void Select(object Replace = null);
        void Delete();
        void Copy(object Before = null, object After = null);
        void Move(object Before = null, object After = null);
        void Paste(object Destination = null, object Link = null);
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface Range : IEnumerable
    {
        Application Application { get; }
        dynamic Parent { get; }
        Worksheet Worksheet { get; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Range MergeArea { get; }
        Range Next { get; }
        Range Previous { get; }
        Range Precedents { get; }
        Range DirectPrecedents { get; }
        Range Dependents { get; }
        Range DirectDependents { get; }
        Areas Areas { get; }
        Range this[object RowIndex, object ColumnIndex = null] { get; }
        Indexed<string> Address { get; }
        Indexed<Range> Offset { get; }
        Indexed<Range> Resize { get; }
        Indexed<Range> End { get; }
        Indexed<Characters> Characters { get; }
        dynamic Value { get; set; }
        dynamic Value2 { get; set; }
        dynamic Formula { get; set; }
        dynamic Text { get; }
        dynamic NumberFormat { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic IndentLevel { get; set; }
        dynamic RowHeight { get; set; }
        dynamic ColumnWidth { get; set; }
        dynamic Hidden { get; set; }
        dynamic ShowDetail { get; set; }
        dynamic OutlineLevel { get; set; }
        dynamic MergeCells { get; set; }
        dynamic HasFormula { get; }
        dynamic HasArray { get; }
        dynamic Left { get; }
        dynamic Top { get; }
        dynamic Name { get; set; }
        Comment Comment { get; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        FormatConditions FormatConditions { get; }
        Validation Validation { get; }
        Hyperlinks Hyperlinks { get; }
        DisplayFormat DisplayFormat { get; }
        Comment AddComment(object Text = null);
        dynamic Activate();
        dynamic Select();
        dynamic Delete(object Shift = null);
        dynamic Insert(object Shift = null, object CopyOrigin = null);
        dynamic Cut(object Destination = null);
        dynamic Copy(object Destination = null);
        dynamic ClearContents();
        dynamic Calculate();
        void Merge(object Across = null);
        void UnMerge();
        dynamic Group(object Start = null, object End = null, object By = null, object Periods = null);
        dynamic Ungroup();
        dynamic FillDown();
        dynamic AutoFit();
        bool Replace(object What, object Replacement, object LookAt = null, object SearchOrder = null,
            object MatchCase = null, object MatchByte = null, object SearchFormat = null, object ReplaceFormat = null);
        dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll,
            XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null);
        dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null,
            object Type = null, object Order2 = null, object Key3 = null,
            object Order3 = null, XlYesNoGuess Header = XlYesNoGuess.xlNo,
            object OrderCustom = null, object MatchCase = null, object Orientation = null, object SortMethod = null,
            object DataOption1 = null, object DataOption2 = null, object DataOption3 = null);
        Range SpecialCells(XlCellType Type, object Value = null);
        Range Find(object What, object After = null, object LookIn = null, object LookAt = null,
            object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext,
            object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        Range FindNext(object After = null);
    }

    public interface Areas : IEnumerable
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Item(object Index = null, object IndexLocal = null, object RefersTo = null);
        Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null,
            object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null,
            object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null);
    }

    public interface Name
    {
        dynamic Parent { get; }
        string Name { get; set; }
        string NameLocal { get; set; }
        dynamic RefersTo { get; set; }
        Range RefersToRange { get; }
        bool Visible { get; set; }
        void Delete();
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
        Window this[object Index] { get; }
    }

    public interface Window
    {
        Application Application { get; }
        dynamic ActiveSheet { get; }
        bool DisplayGridlines { get; set; }
        bool DisplayVerticalScrollBar { get; set; }
        bool DisplayHorizontalScrollBar { get; set; }
        bool DisplayWorkbookTabs { get; set; }
        bool FreezePanes { get; set; }
        int SplitColumn { get; set; }
        int SplitRow { get; set; }
        int WindowNumber { get; }
        dynamic Zoom { get; set; }
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        Panes Panes { get; }
        bool Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Panes
    {
        int Count { get; }
        Pane this[int Index] { get; }
    }

    public interface Pane
    {
        int ScrollRow { get; set; }
        int ScrollColumn { get; set; }
    }

    public interface ProtectedViewWindow
    {
        string Caption { get; }
        Workbook Workbook { get; }
        Workbook Edit(object WriteResPassword = null, object UpdateLinks = null);
        bool Close();
    }

    public interface Font
    {
        dynamic Bold { get; set; }
        dynamic Italic { get; set; }
        dynamic Color { get; set; }
        dynamic Size { get; set; }
        dynamic FontStyle { get; set; }
        dynamic Underline { get; set; }
        dynamic Name { get; set; }
    }

    public interface Interior
    {
        dynamic Color { get; set; }
        dynamic ColorIndex { get; set; }
    }

    public interface DisplayFormat
    {
        Font Font { get; }
        Interior Interior { get; }
    }

    public interface Tab
    {
        dynamic Color { get; set; }
    }

    public interface Borders : IEnumerable
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        dynamic LineStyle { get; set; }
        dynamic Weight { get; set; }
        dynamic Color { get; set; }
    }

    public interface Comment
    {
        Application Application { get; }
        Shape Shape { get; }
        bool Visible { get; set; }
        string Text(object Text = null, object Start = null, object Overwrite = null);
        void Delete();
    }

    public interface Shape
    {
        float Height { get; set; }
        float Width { get; set; }
        float Left { get; set; }
        float Top { get; set; }
        XlPlacement Placement { get; set; }
        TextFrame TextFrame { get; }
        FillFormat Fill { get; }
    }

    public interface TextFrame
    {
        bool AutoSize { get; set; }
        Characters Characters(object Start = null, object Length = null);
    }

    public interface FillFormat
    {
        ColorFormat BackColor { get; }
    }

    public interface ColorFormat
    {
        int RGB { get; set; }
    }

    public interface Characters
    {
        Font Font { get; }
    }

    public interface FormatConditions : IEnumerable
    {
        int Count { get; }
        dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null,
            object String = null, object TextOperator = null, object DateOperator = null, object ScopeType = null);
        dynamic Item(object Index);
        void Delete();
    }

    public interface FormatCondition
    {
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        string Formula1 { get; }
        string Formula2 { get; }
        int Type { get; }
        int Operator { get; }
        string Text { get; }
        void Delete();
    }

    public interface Validation
    {
        int Type { get; }
        void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null,
            object Formula2 = null);
        void Delete();
    }

    public interface Hyperlink
    {
        string Address { get; set; }
        void Delete();
    }

    public interface Hyperlinks
    {
        int Count { get; }
        Hyperlink this[object Index] { get; }
        void Delete();
        dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null,
            object TextToDisplay = null);
    }

    public interface PageSetup
    {
        Application Application { get; }
        XlPageOrientation Orientation { get; set; }
        double BottomMargin { get; set; }
        double TopMargin { get; set; }
        double RightMargin { get; set; }
        double LeftMargin { get; set; }
        double FooterMargin { get; set; }
        double HeaderMargin { get; set; }
        string PrintArea { get; set; }
        string PrintTitleRows { get; set; }
        dynamic FitToPagesWide { get; set; }
        dynamic FitToPagesTall { get; set; }
        dynamic Zoom { get; set; }
        string LeftHeader { get; set; }
        string CenterHeader { get; set; }
        string RightHeader { get; set; }
        string LeftFooter { get; set; }
        string CenterFooter { get; set; }
        string RightFooter { get; set; }
    }

    public interface Outline
    {
        dynamic ShowLevels(object RowLevels = null, object ColumnLevels = null);
    }

    public interface ChartObjects : IEnumerable
    {
        int Count { get; }
    }

    public interface ChartObject
    {
        Chart Chart { get; }
    }

    public interface Chart
    {
        string Name { get; set; }
        bool HasPivotFields { get; set; }
        dynamic SeriesCollection(object Index = null);
    }

    public interface SeriesCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface Series
    {
        dynamic Values { get; set; }
        dynamic XValues { get; set; }
        bool IsFiltered { get; set; }
    }
}
