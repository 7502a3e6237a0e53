/*
 * Keeps a library VBA module collection together with a name-keyed dictionary of wrapped modules.
 * The dictionary is filled once by the constructor, and afterwards only AddVbaModule adds to both
 * the collection and the dictionary. Code can also be replaced by module name through the
 * collection.
 */
using Aspose.Cells.Vba;
using System;
using System.Collections.Generic;
using XlInterface;

namespace Aspose
{
    public class VbaModules : IVbaModules<VbaModuleCollection>
    {
        public VbaModuleCollection Self { get; }

        public Dictionary<String, IVbaModule> VbaModuleDictionary { get; }

        public VbaModules(VbaModuleCollection vbaModuleCollection)
        {
            Self = vbaModuleCollection;
            // The dictionary is built once here, so modules added to the collection by other means
            // are not in it.
            VbaModuleDictionary = CreateVbaModuleDictionary();
        }

        /// <summary>
        /// Creates a dictionary of Vba module names and their 
        /// corresponding aspose Vba module
        /// </summary>
        public Dictionary<String, IVbaModule> CreateVbaModuleDictionary()
        {
            Dictionary<String, IVbaModule> map = new Dictionary<String, IVbaModule>();
            for (int index = 0; index < Self.Count; index++)
            {
                // When names repeat, the first module in collection order is the one kept.
                if (!map.ContainsKey(Self[index].Name))
                    map.Add(Self[index].Name, new VbaModule(Self[index]));
            }
            return map;
        }

        public void AddVbaModule(String name, String codes, XlInterface.VbaModuleType type)
        {
            // if module does not already exists
            if (!VbaModuleDictionary.ContainsKey(name))
            {
                // Add returns the new module's index, which is then used to set its code and to
                // wrap it.
                var i = Self.Add((Cells.Vba.VbaModuleType) type, name);
                Self[i].Codes = codes;
                VbaModuleDictionary.Add(name, new VbaModule(Self[i]));
            }
            // if it does than error
            else
            {
                // A duplicate name throws before anything is added, so neither the collection nor
                // the dictionary changes.
                throw new ArgumentException("A Vba module already exists with the name: " + name);
            }
        }

        public void SetVbaModuleCode(String name, String codes)
        {
            // This goes through the collection's name indexer and does not consult the dictionary.
            Self[name].Codes = codes;
        }

    }
}
