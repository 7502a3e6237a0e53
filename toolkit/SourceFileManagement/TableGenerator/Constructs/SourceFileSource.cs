/*
 * Names the BamSEC filing source as a shared string constant.
 */
namespace SourceFileManagement.TableGenerator.Constructs
{
    public class SourceFileSource
    {
        public const string BamSEC = "BamSEC";
    }
}
