namespace ResearchUtilities.WorkbookMetadata.Constructs
{
    /// <summary>Metadata of a kind that a workbook keeps in its custom XML: read what was saved, build it anew, save it.</summary>
    public interface IWorkbookMetadataWrapper<T>
    {
        T GetPreviouslySavedMetadata();

        T GenerateNewMetadata();

        /// <summary>
        /// Writes the given metadata into the workbook's custom XML, adding it or replacing what
        /// was there.
        /// </summary>
        void AddOrUpdateXml(T data);
    }
}
