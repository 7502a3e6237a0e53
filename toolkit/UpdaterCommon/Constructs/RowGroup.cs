/*
 * A settable data holder for one row group: its start and end rows by index and name, visibility,
 * nesting level and whether it holds subgroups.
 */
namespace UpdaterCommon.Constructs
{
    public class RowGroup
    {
        public int StartRowIndex { get; set; }
        public string StartRowName { get; set; }
        public int EndRowIndex { get; set; }
        public string EndRowName { get; set; }
        public bool IsHidden { get; set; }
        public int Level { get; set; }
        public bool HasSubGroup { get; set; }

        public RowGroup() { }
    }
}
