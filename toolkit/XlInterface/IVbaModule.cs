namespace XlInterface
{
    /// <summary>Interface for a VBA Module of a workbook or add-in.</summary>
    public interface IVbaModule
    {
        /// <summary>Gets the name of module.</summary>
        string Name { get; }

        /// <summary>Gets and sets the code of the module</summary>
        /// <returns>Codes in string format.</returns>
        string Codes { get; set; }

        /// <summary>Gets the <see cref="VbaModuleType"/>. This uniquely identifies where this module is programmatically.</summary>
        VbaModuleType Type { get; }
    }

    /// <inheritdoc />
    public interface IVbaModule<TVbaModule> : IVbaModule
    {
        /// <summary>
        /// Typed access to this module as TVbaModule. Only Codes can be changed. Name and Type are
        /// fixed once the module exists.
        /// </summary>
        TVbaModule Self { get; }
    }
}
