namespace XlInterface
{
    public enum FormatConditionType
    {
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
        IconSets = IconSet,
    }
}
