using System;
using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Interface representing the Microsoft Excel Range object.</summary>
    public interface IRange
    {
        /// <summary>Gets the Application this range.</summary>
        IApplication Application { get; }

        /// <summary>Gets the borders from the range.</summary>
        IBorders Borders { get; }

        /// <summary>Gets first column number of a range starting at 1.</summary>
        int Column { get; }

        /// <summary>Gets columns from the range.</summary>
        IRange Columns { get; }

        /// <summary>Gets enumeration containing columns.</summary>
        IEnumerable<IRange> EnumerableColumns { get; }

        /// <summary>Gets and sets the column outline level.</summary>
        int ColumnOutlineLevel { get; set; }

        /// <summary>Get and sets height of comments.</summary>
        [System.Obsolete("Use .Comment's accessors instead (you may need to change the values used, as Asposeand Interop treated this properly differently - instead explicitly choose cm/px/inches)")]
        double CommentShapeHeight { get; set; }

        /// <summary>Gets and sets height of comments in centimeters.</summary>
        [System.Obsolete("Use Comment.HeightCm")]
        double CommentShapeHeightCm { get; set; }

        /// <summary>Get and sets height of comments in point.</summary>
        [System.Obsolete("Use .Comment's accessors instead (you may need to change the values used, as Asposeand Interop treated this properly differently - instead explicitly choose cm/px/inches)")]
        double CommentShapeHeightPt { get; set; }

        /// <summary>Get and sets the width of the comments.</summary>
        [System.Obsolete("Use Comment.WidthPx")]
        double CommentShapeWidth { get; set; }

        /// <summary>Gets and sets width of comments in Centimeters.</summary>
        [System.Obsolete("Use Comment.WidthCm")]
        double CommentShapeWidthCm { get; set; }

        /// <summary>Gets and sets width of comments in Points.</summary>
        [System.Obsolete("Use .Comment's accessors instead (Pt not available - convert to cm or px or inches)" )]
        double CommentShapeWidthPt { get; set; }

        /// <summary>Position of the top of the comment in centimeters from top corner of Excel grid.</summary>
        double CommentShapeTop { get; set; }

        /// <summary>position of the left of the comment in centimeters from top corner of Excel grid.</summary>
        double CommentShapeLeft { get; set; }

        /// <summary>Placement behaviour of the comment - is it attached to the cell range it contains, and if so is it moved/resized when the cell is.</summary>
        Placement CommentShapePlacement { get; set; }

        /// <summary>Gets and sets comment background color.</summary>
        System.Drawing.Color? CommentBackgroundColor { get; set; }

        /// <summary>Gets and sets comment Text.</summary>
        [System.Obsolete("Use Comment.Text" )]
        string CommentText { get; set; }

        /// <summary>Gets and sets comment notes as Html.</summary>
        string CommentHtmlNote { get; set;}

        /// <summary>Sets or gets if the <see cref="IRange"/> comment is visible.</summary>
        [System.Obsolete("Use Comment.IsVisible")]
        bool CommentVisible { get; set; }

        /// <summary>Gets the number of areas in <see cref="IRange"/>.</summary>
        int Count { get; }

        /// <summary>
        /// Has no doc comment of its own. Count above is documented as the number of areas, so the
        /// two are not interchangeable for a multi-area range.
        /// </summary>
        int CountCells { get; }

        /// <summary>Gets all cells being used as a dependency.</summary>
        /// <remarks>May not work on auto-connected sheets, and may cause update errors when run for large models containing many dependencies</remarks>
        IRange Dependents { get; }

        /// <summary>Gets all cells being used as a dependency as an enumerable list of other ranges.</summary>
        /// <remarks>May not work on auto-connected sheets, and may cause update errors when run for large models containing many dependencies</remarks>
        IEnumerable<IRange> DependentCells { get; }

        /// <summary>Gets if detail is shown for the <see cref="IRange"/>.</summary>
        [System.Obsolete("Use detail shown from the IWorksheet level instead")]
        bool? DetailShown { get; }

        /// <summary>Gets all cells that directly use the cell as a dependency.</summary>
        IRange DirectDependents { get; }

        /// <summary>Gets all cells that directly use the cell as a dependency as an enumerable list of other ranges.</summary>
        IEnumerable<IRange> DirectDependentCells { get; }

        /// <summary>Gets all cells that are used directly by this range.</summary>
        /// <remarks>Calling DirectPrecedents is not supported by Aspose.Cells, so calling this property on the Range will just return this Range after logging a warning</remarks>
        [Obsolete("Use any of the other Precedents functions. This one is not supported in Aspose.")]
        IRange DirectPrecedents { get; }

        /// <summary>Gets all cells that are used directly by this range as an enumerable list of other ranges.</summary>
        /// <returns>All cells of range.</returns>
        IEnumerable<IRange> DirectPrecedentsByString { get; }

        /// <summary>Gets all cells that are used directly by this range as an enumerable list of other ranges.</summary>
        /// <remarks>"SameSheet" means that it only searches within the used range of a sheet to get these. 
        /// It *does not* mean it only gets precedents that are in the same sheet, it just uses the snapshot of the used
        /// range of the current sheet when the WorkBook was copied to Aspose.
        /// This should be preferred over the other precedents functions because Excel's Direct Dependents calculation goes into an infinite loop with defined names.
        /// </remarks>
        /// <returns>Enumeration of the precedent ranges.</returns>
        IEnumerable<IRange> DirectPrecedentsSameSheetInUsedRange { get; }

        /// <summary>Gets <see cref="IRange"/> of entire column.</summary>
        IRange EntireColumn { get; }

        /// <summary>Gets <see cref="IRange"/> of entire rows.</summary>
        IRange EntireRow { get; }

        /// <summary>Gets <see cref="IRange"/> of entire used column.</summary>
        IRange EntireUsedColumn { get; }

        /// <summary>Gets <see cref="IRange"/> of entire used row.</summary>
        IRange EntireUsedRow { get; }

        /// <summary>Gets the merging area of the range.</summary>
        IRange MergeArea { get; }

        /// <summary>Gets or sets string, array, or numeric formula for <see cref="IRange"/> in A1-style notation and in the language of the macro.</summary>
        object Formula { get; set; }

        /// <summary>True if the font is bolded.</summary>
        bool FontBold { get; set; }

        /// <summary>Gets and sets the colour of the font.</summary>
        System.Drawing.Color FontColor { get; set; }

        /// <summary>Gets the display font colour.</summary>
        System.Drawing.Color DisplayFormatFontColor { get; }

        /// <summary>If the font is italicised.</summary>
        bool FontItalic { get; set; }

        /// <summary>Gets and sets the size of the font.</summary>
        double FontSize { get; set; }

        /// <summary>Gets and sets Font style.</summary>
        string FontStyle { get; set; }

        /// <summary>If the font is underlined.</summary>
        bool FontUnderline { get; set; }

        /// <summary>If the <see cref="IRange"/> has a array.</summary>
        bool HasArray { get; }

        /// <summary>If the <see cref="IRange"/> has a dynamic array.</summary>
        bool HasDynamicArray { get; }

        /// <summary>If the <see cref="IRange"/> has an error.</summary>
        bool HasError { get; }

        /// <summary>If the <see cref="IRange"/> has a formula.</summary>
        bool HasFormula { get; }

        /// <summary>If the <see cref="IRange"/> is hidden or not.</summary>
        [System.Obsolete("Use hidden from the IWorksheet level instead")]
        bool Hidden { get; }

        /// <summary>Gets and sets the <see cref="XlHorizontalAlignment" />.</summary>
        XlHorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>Gets and sets the hyperlink at the specified range.</summary>
        Uri Hyperlink { get; set; }

        /// <summary>Gets a determining if the <see cref="IRange"/> is null or not.</summary>
        bool IsNull { get; }

        /// <summary>Gets and sets the interior colour.</summary>
        System.Drawing.Color InteriorColor { get; set; }

        /// <summary>Gets the display interior colour.</summary>
        System.Drawing.Color DisplayFormatInteriorColor { get; }

        /// <summary>Gets and sets the indent level of the <see cref="IRange"/>.</summary>
        int IndentLevel { get; set; }

        /// <summary>Left position of the <see cref="IRange"/> relative to the worksheet origin.</summary>
        double Left { get; }

        /// <summary>Gets and sets the <see cref="IName"/> object.</summary>
        IName Name { get; set; }

        /// <summary>Gets the <see cref="IRange"/> immediately below the current range.</summary>
        IRange Next { get; }

        /// <summary>Gets all cells that this one references, as an IRange.</summary>
        IRange Precedents { get; }

        /// <summary>Gets all cells that this one references, as an enumerable of <see cref="IRange"/>.</summary>
        /// <returns>An enumeration of the precedent ranges.</returns>
        IEnumerable<IRange> PrecedentsByString { get; }

        /// <summary>Gets the <see cref="IRange"/> immediately above the current range.</summary>
        IRange Previous { get; }

        /// <summary>Gets the first row number of the <see cref="IRange"/>.</summary>
        int Row { get; }

        /// <summary>Gets a <see cref="IRange"/> object that represents the rows in the specified range.</summary>
        IRange Rows { get; }

        /// <summary>Gets a <see cref="IRange"/> enumerable of the rows.</summary>
        IEnumerable<IRange> EnumerableRows { get; }

        /// <summary>Gets and sets the row outline level.</summary>
        int RowOutlineLevel { get; set; }

        /// <summary>Top position of the row relative to the worksheet origin.</summary>
        double Top { get; }

        /// <summary>Gets and sets values in Excel.</summary>
        /// <returns>An <see cref="object"/> containing the values of the workbook.</returns>
        object Value { get; set; }

        /// <summary>Gets and sets values in Excel as currency or date.</summary>
        /// <returns>An <see cref="object"/> with selected values in workbook.</returns>
        object ValueInCurrencyOrDateFormat { get; set; }

        /// <summary>Gets the parent <see cref="IWorkbook"/>.</summary>
        IWorkbook Workbook { get; }

        /// <summary>Gets the <see cref="IWorksheet"/> containing the range.</summary>
        IWorksheet Worksheet { get; }

        /// <summary>Gets the <see cref="IComment"/> associated with a specified range.</summary>
        IComment Comment { get; }

        /// <summary>Sets the height of the row.</summary>
        double RowHeight { get; set; }

        /// <summary>Sets the width of a column.</summary>
        double ColumnWidth { get; set; }

        /// <summary>Gets and sets the number format of the range.</summary>
        object NumberFormat { get; set; }

        /// <summary>Gets the number of rows in this range.</summary>
        int RowsCount { get; }

        /// <summary>Gets the number of columns in this range.</summary>
        int ColumnsCount { get; }

        /// <summary>Gets if this range has any format conditions applied.</summary>
        bool HasFormatConditions { get; }

        /// <summary>Adds a Name to a worksheet.</summary>
        /// <param name="name">The name to be added to this worksheet.</param>
        void AddNameToWorksheetScope(string name);

        /// <summary>Adds a Name to a workbook.</summary>
        /// <param name="name">The name to be added to the workbook.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        void AddNameToWorkbookScope(string name, bool overrideExistingName = false);

        /// <summary>Adds a single comment to a <see cref="IRange"/> cell in an <see cref="IWorksheet"/>.</summary>
        /// <param name="comment">Comment to insert.</param>
        void AddComment(object comment);

        /// <summary>Adds a comment, bold header to a <see cref="IRange"/> cell in an <see cref="IWorksheet"/>.</summary>
        /// <example>Adding a bold header,
        ///     AddCommentWithHeader("Subtitle","Body of the comment.").
        /// </example>
        /// <param name="header">Header of the comment.</param>
        /// <param name="body">Body comment.</param>
        void AddCommentWithHeader(object header, object body);

        /// <summary>Adds a format condition to a range in the form of an expression.</summary>
        /// <param name="formula">Formula that acts as the expression.</param>
        /// <returns>Format condition applied to the range.</returns>
        IFormatCondition AddFormatConditionExpression(string formula);

        /// <summary>Adds a <see cref="IFormatCondition"/> to a range specified.</summary>
        /// <param name="type">The type of condition as a <see cref="FormatConditionType"/>.</param>
        /// <param name="op">The operator for the condition as a nullable <see cref="FormatConditionOperator"/>.</param>
        /// <param name="formula1">The first formula for the conditional formatting.</param>
        /// <param name="formula2">If there is a second formula to apply any conditional formatting to.</param>
        /// <returns>The new <see cref="IFormatCondition"/>.</returns>
        IFormatCondition AddFormatCondition(FormatConditionType type, FormatConditionOperator? op, string formula1, string formula2 = null);

        /// <summary>Deletes all format conditions in a range.</summary>
        void DeleteFormatConditions();

        /// <summary>Adds a hyperlink to a <see cref="IRange"/> object.</summary>
        /// <param name="address">Address of the hyperlink.</param>
        /// <param name="screenTip">Screen tip to display if you mouseover a hyperlink.</param>
        /// <param name="textToDisplay">Text to display for the <see cref="IRange"/>.</param>
        void AddHyperlink(string address, string screenTip = null, string textToDisplay = null);

        /// <summary>Adds a basic comment to a <see cref="IRange"/> object.</summary>
        /// <param name="comment">Comment to insert.</param>
        void AddThreadedComment(object comment);

        /// <summary>Adds a threaded comment to a cell.</summary>
        /// <param name="text">Comment text to add.</param>
        /// <param name="authorName">Author of the comment.</param>
        void AddThreadedComment(string text, string authorName);

        /// <summary>Inserts a <see cref="IThreadedComment"/> to a <see cref="IRange"/>.</summary>
        /// <param name="comment">The <see cref="IThreadedComment"/> to insert.</param>
        /// <exception cref="ArgumentException">If comment is not a Aspose or Interop (or neither) threaded comment.</exception>
        void InsertThreadedComment(IThreadedComment comment);

        /// <summary>Gets the list of all threaded comments in the <see cref="IRange"/>.</summary>
        /// <returns>List of <see cref="IThreadedComment"/>.</returns>
        List<IThreadedComment> GetThreadedComments();

        /// <summary>Adds a validation list to the range.</summary>
        /// <param name="formula">Lines that act as a formula.</param>
        void AddValidationList(string formula);

        /// <summary>Removes all data validation from <see cref="IRange"/>.</summary>
        void RemoveDataValidation();

        /// <summary>Activates range.</summary>
        void Activate();

        /// <summary>Autofits the range.</summary>
        void AutoFit();

        /// <summary>Applies border to a <see cref="IRange"/> with options.</summary>
        /// <param name="index">Border to apply from <see cref="BorderIndex"/> enumerative documentation.</param>
        /// <param name="style">Line style of the border from <see cref="LineStyle"/> enumerative documentation.</param>
        /// <param name="weight">Weight of the line from <see cref="XlInterface.Weight"/> enumerative documentation.</param>
        /// <param name="color">Colour of the border.</param>
        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        void ApplyBorder(BorderIndex index, LineStyle style = LineStyle.Continuous, Weight weight = Weight.Thin, System.Drawing.Color? color = null);

        /// <summary>Applies a border to all sides of the range's border.</summary>
        /// <param name="indexes"><see cref="BorderIndex"/>es to apply the border to.</param>
        /// <param name="style">The line style to be applied to all these border indices.</param>
        /// <param name="weight">The weight of the line to be applied to all these border indices.</param>
        /// <param name="color">The color of the line to be applied to all these border indices.</param>
        [Obsolete("Use ApplyBorder method with LineWeightStyle parameter instead")]
        void ApplyBorders(BorderIndex[] indexes, LineStyle style = LineStyle.Continuous, Weight weight = Weight.Thin, System.Drawing.Color? color = null);

        /// <summary>Applies a border to all applicable indices of a range.</summary>
        /// <param name="index">The index of the range whose line style, weight and color are to be changed.</param>
        /// <param name="lineWeightStyle">The style and weight of the line to be applied.</param>
        /// <param name="color">Colour of the lines.</param>
        void ApplyBorder(BorderIndex index, LineWeightStyle lineWeightStyle, System.Drawing.Color? color = null);

        /// <summary>Outlines the borders of an <see cref="IRange"/>.</summary>
        /// <param name="indexes">A set of <see cref="BorderIndex"/>es.</param>
        /// <param name="lineWeightStyle">The line weight and style to apply.</param>
        /// <param name="color">Colour of the lines.</param>
        void ApplyBorders(BorderIndex[] indexes, LineWeightStyle lineWeightStyle, System.Drawing.Color? color = null);

        /// <summary>Applies an interior pattern to range.</summary>
        /// <param name="backgroundType">Pattern of background type to apply from <see cref="InteriorPattern"/> enumerative documentation.</param>
        /// <param name="color">Colour to set interior pattern to.</param>
        void ApplyInteriorPattern(InteriorPattern backgroundType, System.Drawing.Color color);

        /// <summary>
        ///     Will apply all the borders of the source range to this <see cref="IRange"/>.
        /// </summary>
        /// <param name="source">The <see cref="IRange"/> to copy all borders from.</param>
        void ApplyBorders(IRange source);

        /// <summary>Calculates a specific range if it is dependent.</summary>
        /// <remarks>Calculates range. (Warning: Inefficient operation on Aspose. May be slow as if you were calculating the whole sheet.).</remarks>
        void Calculate();

        /// <summary>Used to copy a range. Does NOT WORK on Aspose.</summary>
        /// <remarks>THIS FUNCTION DOES NOT WORK ON ASPOSE!!! IT IS HERE AS A PROTOTYPE FOR THE INTEROP IMPLEMENTATION!!!</remarks>
        [Obsolete("Not supported by Aspose. Please use the other form of Copy(destination), or Paste(...) with the \'copyRange\' argument")]
        void Copy();

        /// <summary>Gets a <see cref="IRange"/> of the columns from the start to the end column index.</summary>
        /// <param name="startColumnIndex">Start column of the columns.</param>
        /// <param name="endColumnIndex">End column of the columns.</param>
        /// <returns>A <see cref="IRange"/> of the columns.</returns>
        IRange ChangeColumns(int startColumnIndex, int endColumnIndex);

        /// <summary>Gets a <see cref="IRange"/> of the column at the given index.</summary>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns>A <see cref="IRange"/> of the column.</returns>
        IRange ChangeColumns(int columnIndex);

        /// <summary>Returns a <see cref="IRange"/> of the row with option of starting and ending index.</summary>
        /// <param name="startRowIndex">Index of the first row.</param>
        /// <param name="endRowIndex">Index of the last row.</param>
        /// <returns>Range of the row.</returns>
        IRange ChangeRows(int startRowIndex, int endRowIndex);

        /// <summary>Returns a <see cref="IRange"/> of the row at the given index.</summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>Range of the row.</returns>
        IRange ChangeRows(int rowIndex);

        /// <summary>Clears the range of all content.</summary>
        /// <param name="usePutValue">If true, will use PutValue() to clear the <see cref="IRange"/>, which executes significantly faster. See the note on the interface for PutValue().</param>
        void ClearContents(bool usePutValue = false);

        /// <summary>Used to cut a range. THIS FUNCTION DOES NOT WORK ON ASPOSE!!! IT IS HERE AS A PROTOTYPE FOR THE INTEROP IMPLEMENTATION!!!.</summary>
        /// <remarks>THIS FUNCTION DOES NOT WORK ON ASPOSE!!! IT IS HERE AS A PROTOTYPE FOR THE INTEROP IMPLEMENTATION!!!</remarks>
        [Obsolete("Not supported by Aspose. Use the other form of Cut(destination). If you need the Interop Cut() in conjunction with Paste(...)'s special arguments, please cast to an Interop Range and use those methods directly.")]
        void Cut();

        /// <summary>Cuts a <see cref="IRange"/> down or to the right.</summary>
        /// <param name="pasteRange">Paste location.</param>
        /// <param name="direction">Cut direction (up, right, left, down).</param>
        [Obsolete("Use the other version of this method which uses CutPasteDirection instead Direction")]
        void Cut(IRange pasteRange, Direction direction);

        /// <summary>Cuts down or right.</summary>
        /// <param name="destinationRange">The destination of the paste.</param>
        /// <param name="direction">The direction of the cut, as a <see cref="CutPasteDirection"/>.</param>
        void Cut(IRange destinationRange, CutPasteDirection direction);

        /// <summary>Cuts down or right.</summary>
        /// <param name="destinationRange">The target Excel range as <see cref="IRange"/>.</param>
        void Cut(IRange destinationRange);

        /// <summary>Used to copy a range.</summary>
        /// <param name="destinationRange">Destination of the value.</param>
        void Copy(IRange destinationRange);

        /// <summary>Deletes the range, shifting the remaining cells in the given direction.</summary>
        /// <param name="direction">Direction to shift the remaining cells.</param>
        void Delete(Direction direction = Direction.Up);

        /// <summary>Deletes a comment associated with a <see cref="IRange"/>.</summary>
        void DeleteComment();

        /// <summary>Duplicates formatting of a <see cref="IRange"/> to a target cell.</summary>
        /// <param name="targetCell">Cell to which to transfer this formatting to.</param>
        /// <param name="honourGrouping">True if should honour grouping or not.</param>
        /// <param name="honourRowColumnDimensions">True to set target rows to same style as source.</param>
        void DuplicateFormatting(IRange targetCell, bool honourGrouping, bool honourRowColumnDimensions);

        /// <summary>Fill down data.</summary>
        /// <returns>Filled down data as a <see cref="object"/>.</returns>
        object FillDown();

        /// <summary>Split pane or frozen pane settings.</summary>
        /// <param name="freeze">True if window has a frozen pane, false if it has a split pane.</param>
        void FreezePanes(bool freeze);

        /// <summary>Groups range.</summary>
        [Obsolete("Use group from the IWorksheet level instead")]
        void Group();

        /// <summary>Gets an address of a cell.</summary>
        /// <param name="rowAbsolute">True if you want to get the absolute row reference, false otherwise.</param>
        /// <param name="columnAbsolute">True if you want to get the absolute column reference, false otherwise.</param>
        /// <param name="external">True if you want to get the external reference form of the address.</param>
        /// <param name="includeWorksheetName">False to exclude the worksheet's name from the address, True to include.</param>
        /// <returns>String of the address.</returns>
        string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, bool external = false, bool includeWorksheetName = false);

        /// <summary>Gets all blank cells.</summary>
        /// <returns>An <see cref="IRange"/>.</returns>
        IRange GetBlankCells();

        /// <summary>Gets all blank cells.</summary>
        /// <returns>An <see cref="IEnumerable{T}"/>.</returns>
        IEnumerable<IRange> GetEnumerableBlankCells();

        /// <summary>Gets all cells that contain data.</summary>
        /// <returns>An <see cref="IEnumerable{T}"/>.</returns>
        IEnumerable<IRange> GetCells();

        /// <summary>Gets an enumerative list of all the cells containing comments.</summary>
        IEnumerable<IRange> GetEnumerableCommentCells();

        /// <summary>Gets <see cref="IRange"/> of constant cells.</summary>
        IRange GetConstantCells();

        /// <summary>Gets enumerative <see cref="IRange"/> of constant cells.</summary>
        IEnumerable<IRange> GetEnumerableConstantCells();

        /// <summary>Gets <see cref="IRange"/> of error cells.</summary>
        /// <returns>A <see cref="IRange"/> of the error cells.</returns>
        IRange GetErrorCells();

        /// <summary>Gets the enumerative cells with errors.</summary>
        /// <returns>An enumerative <see cref="IRange"/> of the error cells.</returns>
        IEnumerable<IRange> GetEnumerableErrorCells();

        /// <summary>Gets cells with formulas.</summary>
        IRange GetFormulaCells();

        /// <summary>Gets <see cref="IEnumerable{T}"/> of cells with formulae.</summary>
        IEnumerable<IRange> GetEnumerableFormulaCells();

        /// <summary>Hides a <see cref="IRange"/>.</summary>
        [Obsolete("Use hide detail from the IWorksheet level instead")]
        void HideDetail();

        /// <summary>Inserts a blank <see cref="IRange"/>.</summary>
        /// <param name="direction">How to insert the blank <see cref="IRange"/> (down or to the right).</param>
        [Obsolete("Insert ranges at the IWorksheet level instead")]
        void InsertRange(Direction direction);

        /// <summary>Gets the cross over of 2 <see cref="IRange"/>.</summary>
        /// <param name="otherRange">Range to see the cross over to.</param>
        IRange Intersection(IRange otherRange);

        /// <summary>Gets the <see cref="IEnumerable{IRange}"/> of a cross over of 2 <see cref="IRange"/>.</summary>
        /// <param name="otherRange">Range to see the cross over to.</param>
        IEnumerable<IRange> EnumerableIntersection(IRange otherRange);

        /// <summary>Checks if a <see cref="IRange"/> has a comment in its cell or not.</summary>
        /// <returns>Bool determing if the cell has a comment.</returns>
        bool HasComment();

        /// <summary>Checks if the range has data validation (dropdown).</summary>
        bool HasDataValidation();

        /// <summary>Checks if the range has a threaded comment .</summary>
        /// <returns>true if the comment is found.</returns>
        bool HasThreadedComment();

        /// <summary>Checks if <see cref="IRange"/> is empty or not.</summary>
        /// <returns>True if range is empty.</returns>
        bool IsEmpty();

        /// <summary>Merges the <see cref="IRange"/> into 1 area.</summary>
        void Merge();

        /// <summary>Gets a <see cref="IRange"/> by size offset from a current <see cref="IRange"/>.</summary>
        /// <param name="rowOffset">The row offset.</param>
        /// <param name="columnOffset">The column offset.</param>
        /// <returns>The offset <see cref="IRange"/>.</returns>
        IRange Offset(int rowOffset, int columnOffset);

        /// <summary>Pastes a <see cref="IRange"/> with the specfied paste options.</summary>
        /// <param name="pasteAll">Pastes all of the pasteable Excel data.</param>
        /// <param name="copyRange">If null, this causes paste to use the last cut / copy source range in the current Clipboard.</param>
        /// <param name="pasteAllExceptBorders">Pastes all of the pasteable Excel data except for borders.</param>
        /// <param name="pasteAllMergingConditionalFormats">Pastes all of the pasteable Excel data for which Conditional Formats are merged.</param>
        /// <param name="pasteAllUsingSourceTheme">Pastes all of the paste-able Excel data using the Theme of the source cell.</param>
        /// <param name="pasteColumnWidths">Pastes the Column Widths of the source cells.</param>
        /// <param name="pasteComments">Pastes the comments in the range.</param>
        /// <param name="pasteFormats">Pastes Excel formatting.</param>
        /// <param name="pasteFormulas">Pastes Excel formulae.</param>
        /// <param name="pasteFormulasAndNumberFormats">Pastes Excel formulae and number formattings.</param>
        /// <param name="pasteValidation">Pastes the validations of the range.</param>
        /// <param name="pasteValues">Pastes the values of the range.</param>
        /// <param name="pasteValuesAndNumberFormats">Pastes the values and number formattings of the range.</param>
        void Paste(
            bool pasteAll,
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
            bool pasteValuesAndNumberFormats = false);

        /// <summary>Used to paste range from copy. Does NOT WORK on Aspose.</summary>
        /// <remarks>THIS FUNCTION DOES NOT WORK ON ASPOSE!!! IT IS HERE AS A PROTOTYPE FOR THE INTEROP IMPLEMENTATION!!!</remarks>
        [Obsolete("Not supported by Aspose. Use Cut() or Copy() with the destination argument, or Paste() with the \'copyRange\' argument.")]
        void Paste2();

        /// <summary>Removes all borders.</summary>
        void RemoveAllBorders();

        /// <summary>Tries to remove borders from a range, specified by <see cref="BorderIndex"/>.</summary>
        /// <param name="borders">Borders to remove from the specified range.</param>
        void RemoveBorders(params BorderIndex[] borders);

        /// <summary>Returns if interior colour range has no fill property.</summary>
        /// <returns>True if the interior colour does not have a fill.</returns>
        bool IsInteriorColorNoFill();

        /// <summary>Removes interior colour on range.</summary>
        void RemoveInteriorColor();

        /// <summary>Resizes the range to the row and sizes given.</summary>
        /// <param name="rowSize">Size of the row (number of rows) the range should be resized to.</param>
        /// <param name="columnSize">Size of the column (number of columns) the range should be resized to.</param>
        /// <returns>A new range, i.e. this cell.Resize(5,5) would return a 5x5 Range of A1 to E5 given the cell is A1, as opposed to B2 to F6. Use Offset() for the latter.</returns>
        IRange Resize(int rowSize, int columnSize);

        /// <summary>Replaces text in the range with the given string.</summary>
        /// <param name="oldText">Old text to replace.</param>
        /// <param name="newText">New text to replace old with.</param>
        void Replace(string oldText, string newText);

        /// <summary>Shortcut for Selecting a <see cref="IRange"/>.</summary>
        void Select();

        /// <summary>Sets how many characters in a <see cref="IRange"/> are bolded starting from an index.</summary>
        /// <param name="startCharacter">Character to start bolding from.</param>
        /// <param name="length">Amount of characters to bold.</param>
        void SetCharactersFontBold(int startCharacter, int length);

        /// <summary>Allows you to set a range as an array formula without worrying about the differences between how Aspose and Interop handle this.</summary>
        /// <param name="formula">Formula to set. The formula should be entered without the {} brackets Excel normally uses, or it will cause the formula to fail.</param>
        /// <exception cref="ArgumentException">If the <paramref name="formula"/> begins with '=' or is empty.</exception>
        void SetArrayFormula(string formula);

        /// <summary>Allows you to set the dynamic array formula here across Interop and Aspose. Please note that this is not the "Old Array Formula"- ie, the CTRL+SHIFT+ENTER sort. This is the new spilling style array formula in Office 365 Excel. If the formula does not return an array, and calculateValue is not true, an exception will be thrown.</summary>
        /// <param name="formula">The formula to set.</param>
        /// <param name="calculateValue">If true, and the formula does not return an array, will calculate the value so that the formula sets as a normal formula</param>
        /// <exception cref="ArgumentException">If the <paramref name="formula"/> begins with an '=' or is empty.</exception>
        void SetDynamicArrayFormula(string formula, bool calculateValue = false);

        /// <summary>Shows detail in a range.</summary>
        [Obsolete("Use show detail from the IWorksheet level instead")]
        void ShowDetail();

        /// <summary>Sorts a <see cref="IRange"/>.</summary>
        /// <param name="sortField1">First field to sort by.</param>
        /// <param name="ascendingSortOrder1">If first sort order is in ascending order.</param>
        /// <param name="headerInRange">If is header in range.</param>
        /// <param name="sortField2">Second field to sort by (Optional).</param>
        /// <param name="ascendingSortOrder2">If second sort order is in ascending order.</param>
        /// <param name="sortField3">Third field to sort by (Optional).</param>
        /// <param name="ascendingSortOrder3">If third sort order is in ascending order (Optional).</param>
        void Sort(IRange sortField1, bool ascendingSortOrder1, bool headerInRange, IRange sortField2 = null, bool? ascendingSortOrder2 = null, IRange sortField3 = null, bool? ascendingSortOrder3 = null);

        /// <summary>Ungroups grouped <see cref="IRange"/>.</summary>
        [Obsolete("Use ungroup from the IWorksheet level instead")]
        void Ungroup();

        /// <summary>Gets an <see cref="IRange"/> combining two ranges together.</summary>
        /// <param name="otherRange">Result of union.</param>
        IRange Union(IRange otherRange);

        /// <summary>Unmerges the <see cref="IRange"/> cell.</summary>
        void UnMerge();
        
        /// <summary>Sets the formula of a cell using VBA code within the currently opened Workbook.</summary>
        /// <param name="formula">The formula to set on the cell.</param>
        /// <param name="checkAddIn">If true will check to see if an add-in is currently loaded.  If an add-in is loaded then will perform some operations.</param>
        void SetFormula(string formula, bool checkAddIn = false);
        
        /// <summary>Gets the current group level for the range.</summary>
        int GroupLevel { get; }

        /// <summary>If the range is hidden or not.</summary>
        bool IsHidden { get; set; }
    }

    /// <inheritdoc />
    public interface IRange<TRange> : IRange
    {
        /// <summary>
        /// Gives typed access to the implementation's own object, like Self on the wrapper base
        /// classes. Code that holds only a plain IRange cannot reach it without casting to this
        /// generic interface.
        /// </summary>
        TRange Self { get; }
    }
}
