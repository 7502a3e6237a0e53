namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// One column heading of a text table header line: its text, where it starts and ends in the line, and the single year it names.
    /// </summary>
    public record LineTableHeaderComponent(string contents, int startIndex, int endIndex, int? singleMatchedYear);
}
