using System;

namespace ToolkitUtilities.Constants
{
    /// <summary>
    /// Marks a constant that holds the Excel defined name it refers to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReferencingNameAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple defaults to false, so a member carries at most one name.
        /// </summary>
        public ReferencingNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
