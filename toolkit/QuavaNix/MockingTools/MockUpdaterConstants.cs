namespace QuavaNix.MockingTools
{
    /// <summary>
    /// The dimensions of the mocked model of ModelMocker and IRangeMocker: four rows above the period header row (row 5),
    /// two title columns, then the header cells of IRangeMocker (23 quarterly: Q1-2016 to FY2019 and three forecast years;
    /// 21 half-yearly: H1-2013 to FY2018 and three forecast years). The most recent period is the last historical sub-year period.
    /// </summary>
    public static class MockUpdaterConstants
    {
        /// <summary>
        /// All indices are 1-based. Column counts are two title columns plus the header cells: 2 +
        /// 23 = 25 for quarters and 2 + 21 = 23 for half years. Row 5 is the header row, and rows 6
        /// to 20 are filler.
        /// </summary>
        public static class TestIndices
        {
            public const int TotalNumberOfRows = 20;
            public const int TotalNumberOfColumnsQ = 25;
            public const int TotalNumberOfColumnsHY = 23;
            public const int MrqColumnQ = 19;
            public const int MrqColumnHY = 17;
        }
    }
}
