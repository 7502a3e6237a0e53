/*
 * Lists fourteen conditional-format kinds, then adds seven aliases that map onto them.
 */
namespace XlInterface
{
    public enum FormatConditionType
    {
        /// <summary>
        /// Values are implicit and count up from 0, so CellValue is 0 and Top10 is 4; inserting or
        /// reordering members here changes every later value and its aliases.
        /// </summary>
        CellValue,
        Expression,
        ColorScale,
        Databar,
        Top10,
        IconSet,
        UniqueValues,
        TextString,
        BlanksCondition,
        TimePeriod,
        AboveAverageCondition,
        NoBlanksCondition,
        ErrorsCondition,
        NoErrorsCondition,
        DataBar = Databar,
        Blanks = BlanksCondition,
        AboveAverage = AboveAverageCondition,
        NoBlanks = NoBlanksCondition,
        Errors = ErrorsCondition,
        NoErrors = NoErrorsCondition,
        IconSets = IconSet,
    }
}
