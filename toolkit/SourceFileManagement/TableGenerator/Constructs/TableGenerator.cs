using System.ComponentModel;

namespace SourceFileManagement.TableGenerator.Constructs
{
    /// <summary>
    /// The generator that found the tables of a source file.
    /// </summary>
    public enum TableGenerator
    {
        /// <summary>
        /// Description attributes give the display name of each generator.
        /// </summary>
        [Description("Textract")]
        Textract,
        [Description("Html")]
        Html
    }
}
