/*
 * Exposes a library VBA module through the XlInterface contract, with a read-only name and type
 * and read-write source code.
 */
using Aspose.Cells.Vba;
using System;
using XlInterface;

namespace Aspose
{
    public class VbaModule : IVbaModule<Cells.Vba.VbaModule>
    {
        public string Name => Self.Name;

        public string Codes { get => Self.Codes; set => Self.Codes = value; }

        /// <summary>
        /// The type is converted by a numeric cast, so the two enums must give matching members the
        /// same values.
        /// </summary>
        public XlInterface.VbaModuleType Type => (XlInterface.VbaModuleType) Self.Type;

        public Cells.Vba.VbaModule Self { get; set; }

        public VbaModule(Cells.Vba.VbaModule module)
        {
            Self = module;
        }

        ~VbaModule()
        {
            if (Self != null)
                Self = null;
        }
    }
}
