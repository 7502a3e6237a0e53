using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Interface representing a collection of <see cref="IVbaModule"/> that are part of a <see cref="IWorkbook"/>.</summary>
    /// <remarks>This interface itself is not an IEnumerable, but it does provide a dictionary of modules, as well as an interface to add new modules.Its usage mirrors the way Interop Excel has a dictionary of modules, and adds a new ones.</remarks>
    public interface IVbaModules
    {
        /// <summary>Returns a dictionary of <see cref="IVbaModule"/>.  We wrap Interop VBComponent, or Aspose VbaModule objects in this interface, and use it throughout the model.  Key is the name of the module, and the dictionary amalgmates all types of modules, standard, workbook level, sheetobject level or add in.</summary>
        Dictionary<string, IVbaModule> VbaModuleDictionary { get; }

        /// <summary>Adds a new blank <see cref="IVbaModule"/> to the host <see cref="IWorkbook"/>.</summary>
        /// <param name="name">Name of the new <see cref="IVbaModule"/>.</param>
        /// <param name="codes">Code inside the module.</param>
        /// <param name="type">The type of <see cref="IVbaModule"/>.</param>
        void AddVbaModule(string name, string codes, VbaModuleType type);

        /// <summary>Sets the code in the <see cref="IVbaModule"/> with the <see cref="string"/> <paramref name="name"/> to the <see cref="string"/> <paramref name="code"/> value.</summary>
        /// <param name="name">Name of the <see cref="IVbaModule"/> to set the code in.</param>
        /// <param name="code">Code to insert into the <see cref="IVbaModule"/>.</param>
        void SetVbaModuleCode(string name, string code);
    }

    /// <inheritdoc />
    public interface IVbaModules<TVbaModuleCollection> : IVbaModules
    {
        /// <summary>
        /// Typed access to this collection as TVbaModuleCollection. VbaModuleDictionary is a single
        /// Dictionary keyed by module name across all module types. Two modules therefore cannot
        /// share a name even when their VbaModuleType differs. AddVbaModule and SetVbaModuleCode
        /// both identify a module by that same name.
        /// </summary>
        TVbaModuleCollection Self { get; }
    }
}
