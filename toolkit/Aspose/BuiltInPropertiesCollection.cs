using Aspose.Cells.Properties;
using XlInterface;

namespace Aspose
{
    /// <summary>
    /// This wraps Aspose's built-in document properties. Self comes from the base class.
    /// </summary>
    public class BuiltInPropertiesCollection : BuiltInPropertiesCollection<BuiltInDocumentPropertyCollection>, IBuiltInWorkbookProperties
    {
        public BuiltInPropertiesCollection(BuiltInDocumentPropertyCollection properties) : base(properties)
        {

        }

        /// <summary>
        /// A property (getter) that gets document properties by its name.
        /// </summary>
        /// <param name="key"> The name of relevant document property. </param>
        /// <returns></returns>
        public object this[string key] => Self[key];

        /// <summary>
        /// A property (getter/setter) that gets/sets the title of the document.
        /// </summary>
        /// <returns> The title of the document. </returns>
        public string Title
        {
            get => Self.Title;
            set => Self.Title = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the comment of the document.
        /// </summary>
        /// <returns> The comment of the workbook. </returns>
        public string Comments
        {
            get => Self.Comments;
            set => Self.Comments = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the status of the document.
        /// </summary>
        /// <returns> The status of the document. </returns>
        public string Status
        {
            // Status is stored in Aspose's ContentStatus.
            get => Self.ContentStatus;
            set => Self.ContentStatus = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the categories of the document.
        /// </summary>
        /// <returns> The categories of the document. </returns>
        public string Categories
        {
            // Categories is stored in Aspose's Category, under a different name.
            get => Self.Category;
            set => Self.Category = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the subject of the document.
        /// </summary>
        /// <returns> The subject of the document. </returns>
        public string Subject
        {
            get => Self.Subject;
            set => Self.Subject = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the base of hyperlink in the document.
        /// </summary>
        /// <returns> The base of hyperlink of the document. </returns>
        public string HyperlinkBase
        {
            get => Self.HyperlinkBase;
            set => Self.HyperlinkBase = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets document's company.
        /// </summary>
        /// <returns> The document's company. </returns>
        public string Company
        {
            get => Self.Company;
            set => Self.Company = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets manager of the document.
        /// </summary>
        /// <returns></returns>
        public string Manager
        {
            get => Self.Manager;
            set => Self.Manager = value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets author of the document.
        /// </summary>
        /// <returns> The author of the document. </returns>
        public string Author
        {
            get => Self.Author;
            set => Self.Author = value;
        }

        /// <summary>
        /// This overwrites all nine properties with the source's values, including empty or null
        /// ones. It does not merge. Built-in properties not listed here keep their current values.
        /// </summary>
        public void SetProperties(IBuiltInWorkbookProperties properties)
        {
            Title = properties.Title;
            Comments = properties.Comments;
            Status = properties.Status;
            Categories = properties.Categories;
            Subject = properties.Subject;
            HyperlinkBase = properties.HyperlinkBase;
            Company = properties.Company;
            Manager = properties.Manager;
            Author = properties.Author;
        }
    }
}
