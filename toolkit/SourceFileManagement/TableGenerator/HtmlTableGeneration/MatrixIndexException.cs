/*
 * Reports a matrix indexing failure, adding the HTML document's title and the matrix row and
 * column counts to the message.
 */
using System;
using System.Linq;
using QuavaNix.Exceptions;

namespace SourceFileManagement.TableGenerator.HtmlTableGeneration
{
    class MatrixIndexException : BaseLanvoraException
    {
        static string GetMessage(string message, ColumnRowMatrix columnRowMatrix)
        {
            // Title stays null without table nodes or a head title, and interpolation then prints
            // nothing for it.
            var title = columnRowMatrix.TableNodes.FirstOrDefault()?
                .OwnerDocument.DocumentNode.SelectSingleNode("//head/title")?
                .InnerText;
            return $"{message} Matrix: {title} Dim: {columnRowMatrix.RowsCount}, {columnRowMatrix.ColumnsCount}";
        }

        public MatrixIndexException(string message, ColumnRowMatrix matrix, Exception innerException) : base(GetMessage(message, matrix), innerException)
        {
        }
    }
}
