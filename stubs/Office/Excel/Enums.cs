// Stands in for the enumerations of Microsoft.Office.Interop.Excel (Excel's type library) that the toolkit uses,
// with Excel's own numeric values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

    public enum XlLineStyle
    {
        xlContinuous = 1, xlDash = -4115, xlDashDot = 4, xlDashDotDot = 5, xlDot = -4118, xlDouble = -4119,
        xlSlantDashDot = 13, xlLineStyleNone = -4142
    }

    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }

    public enum XlBordersIndex
    {
        xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10,
        xlInsideVertical = 11, xlInsideHorizontal = 12
    }

    public enum XlUnderlineStyle
    {
        xlUnderlineStyleNone = -4142, xlUnderlineStyleSingle = 2, xlUnderlineStyleDouble = -4119,
        xlUnderlineStyleSingleAccounting = 4, xlUnderlineStyleDoubleAccounting = 5
    }

    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }

    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }

    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }

    public enum XlLink { xlExcelLinks = 1, xlOLELinks = 2, xlPublishers = 5, xlSubscribers = 6 }

    public enum XlFindLookIn { xlValues = -4163, xlFormulas = -4123, xlComments = -4144 }

    /// <summary>
    /// Only these formats exist here; Excel's enumeration has many more members.
    /// </summary>
    public enum XlFileFormat { xlCSV = 6, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52, xlWorkbookDefault = 51 }

    public enum XlCellType
    {
        xlCellTypeBlanks = 4, xlCellTypeConstants = 2, xlCellTypeFormulas = -4123, xlCellTypeComments = -4144,
        xlCellTypeLastCell = 11, xlCellTypeVisible = 12
    }

    public enum XlSpecialCellsValue { xlNumbers = 1, xlTextValues = 2, xlLogical = 4, xlErrors = 16 }

    public enum XlPlacement { xlMoveAndSize = 1, xlMove = 2, xlFreeFloating = 3 }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1, xlNotBetween = 2, xlEqual = 3, xlNotEqual = 4, xlGreater = 5, xlLess = 6, xlGreaterEqual = 7,
        xlLessEqual = 8
    }

    public enum XlFormatConditionType
    {
        xlCellValue = 1, xlExpression = 2, xlColorScale = 3, xlDatabar = 4, xlTop10 = 5, xlIconSets = 6,
        xlUniqueValues = 8, xlTextString = 9, xlBlanksCondition = 10, xlTimePeriod = 11,
        xlAboveAverageCondition = 12, xlNoBlanksCondition = 13, xlErrorsCondition = 16, xlNoErrorsCondition = 17
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108, xlHAlignCenterAcrossSelection = 7, xlHAlignDistributed = -4117, xlHAlignFill = 5,
        xlHAlignGeneral = 1, xlHAlignJustify = -4130, xlHAlignLeft = -4131, xlHAlignRight = -4152
    }

    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }

    public enum XlDVType
    {
        xlValidateInputOnly = 0, xlValidateWholeNumber = 1, xlValidateDecimal = 2, xlValidateList = 3,
        xlValidateDate = 4, xlValidateTime = 5, xlValidateTextLength = 6, xlValidateCustom = 7
    }

    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }

    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }

    public enum XlPasteType
    {
        xlPasteAll = -4104, xlPasteAllExceptBorders = 7, xlPasteAllMergingConditionalFormats = 14,
        xlPasteAllUsingSourceTheme = 13, xlPasteColumnWidths = 8, xlPasteComments = -4144, xlPasteFormats = -4122,
        xlPasteFormulas = -4123, xlPasteFormulasAndNumberFormats = 11, xlPasteValidation = 6, xlPasteValues = -4163,
        xlPasteValuesAndNumberFormats = 12
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone = -4142, xlPasteSpecialOperationAdd = 2, xlPasteSpecialOperationSubtract = 3,
        xlPasteSpecialOperationMultiply = 4, xlPasteSpecialOperationDivide = 5
    }

    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }

    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }
}
