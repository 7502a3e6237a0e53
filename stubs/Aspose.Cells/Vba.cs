// Stands in for Aspose.Cells.Vba: the workbook's VBA project, kept in memory only (ClosedXML can't hold VBA).
namespace Aspose.Cells.Vba
{
    using System.Collections.Generic;
    using System.Linq;

    public class VbaProject
    {
        public VbaModuleCollection Modules { get; } = new VbaModuleCollection();
    }

    public class VbaModule
    {
        public string Name { get; internal set; }

        public string Codes { get; set; }

        public VbaModuleType Type { get; internal set; }
    }

    public class VbaModuleCollection
    {
        private readonly List<VbaModule> modules = new List<VbaModule>();

        public int Count => modules.Count;

        public VbaModule this[int index] => modules[index];

        public VbaModule this[string name] => modules.FirstOrDefault(m => m.Name == name);

        public int Add(VbaModuleType type, string name)
        {
            modules.Add(new VbaModule { Type = type, Name = name, Codes = string.Empty });
            return modules.Count - 1;
        }

        internal void CopyFrom(VbaModuleCollection source)
        {
            modules.Clear();
            modules.AddRange(source.modules.Select(m => new VbaModule { Name = m.Name, Codes = m.Codes, Type = m.Type }));
        }
    }

    public enum VbaModuleType
    {
        Procedural = 0,
        Document = 1,
        Class = 2,
        Designer = 3,
    }
}
