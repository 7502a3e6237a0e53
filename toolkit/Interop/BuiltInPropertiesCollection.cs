/*
 * Reads and writes a fixed set of built-in workbook properties on an Office DocumentProperties
 * object, looking each one up by its name through the base class's Self indexer. Most getters
 * return null when the named entry is missing, and their setters quietly skip the write. Author is
 * read and written without that check. SetProperties copies all nine values from another
 * IBuiltInWorkbookProperties, one property setter at a time.
 */
using XlInterface;
using Microsoft.Office.Core;

namespace Interop
{
    public class BuiltInPropertiesCollection: BuiltInPropertiesCollection<DocumentProperties>, IBuiltInWorkbookProperties
    {
        public BuiltInPropertiesCollection(DocumentProperties properties) : base(properties) { }

        /// <summary>
        /// The lookup happens on each access; ?. turns a missing entry into a null result, and the
        /// setter's null check means a missing entry is ignored rather than created.
        /// </summary>
        public string Title { get => Self["Title"]?.Value; set { if (Self["Title"] != null) Self["Title"].Value = value; } }
        public string Comments { get => Self["Comments"]?.Value; set { if (Self["Comments"] != null) Self["Comments"].Value = value; } }
        public string Status { get => Self["Status"]?.Value; set { if (Self["Status"] != null) Self["Status"].Value = value; } }
        public string Categories { get => Self["Categories"]?.Value; set { if (Self["Categories"] != null) Self["Categories"].Value = value; } }
        public string Subject { get => Self["Subject"]?.Value; set { if (Self["Subject"] != null) Self["Subject"].Value = value; } }
        public string HyperlinkBase { get => Self["HyperlinkBase"]?.Value; set { if (Self["HyperlinkBase"] != null) Self["HyperlinkBase"].Value = value; } }
        public string Company { get => Self["Company"]?.Value; set { if (Self["Company"] != null) Self["Company"].Value = value; } }
        public string Manager { get => Self["Manager"]?.Value; set { if (Self["Manager"] != null) Self["Manager"].Value = value; } }
        public string Author { get => Self["Author"].Value; set => Self["Author"].Value = value; }

        /// <summary>
        /// Source values are assigned as they are, so a null in the source is written to any entry
        /// that exists; Author is copied last.
        /// </summary>
        public void SetProperties(IBuiltInWorkbookProperties properties) {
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
