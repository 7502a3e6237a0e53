namespace XlInterface
{
    /// <summary>
    /// Standard document properties of a workbook, each held as a plain string. SetProperties takes
    /// another instance of this same interface, so a whole set can be applied from one source in a
    /// single call.
    /// </summary>
    public interface IBuiltInWorkbookProperties
    {
        /// <summary>Gets and sets the title for a <see cref="IWorkbook"/>.</summary>
        string Title { get; set; }

        /// <summary>Gets and sets the comments for a <see cref="IWorkbook"/>.</summary>
        string Comments { get; set; }

        /// <summary>Gets and sets the status for a <see cref="IWorkbook"/>.</summary>
        string Status { get; set; }

        /// <summary>Gets and sets the categories for a <see cref="IWorkbook"/>.</summary>
        string Categories { get; set; }

        /// <summary>Gets and sets the subject for a <see cref="IWorkbook"/>.</summary>
        string Subject { get; set; }

        /// <summary>Gets and sets the hyperlink base for a <see cref="IWorkbook"/>.</summary>
        string HyperlinkBase { get; set; }

        /// <summary>Gets and sets the company for a <see cref="IWorkbook"/>.</summary>
        string Company { get; set; }

        /// <summary>Gets and sets the manager for a <see cref="IWorkbook"/>.</summary>
        string Manager { get; set; }

        /// <summary>Gets and sets the author of a <see cref="IWorkbook"/>.</summary>
        string Author { get; set; }

        /// <summary>Sets the properties of a <see cref="IWorkbook"/>.</summary>
        /// <param name="properties">Properties object to set a <see cref="IWorkbook"/> to.</param>
        void SetProperties(IBuiltInWorkbookProperties properties);
    }
}
