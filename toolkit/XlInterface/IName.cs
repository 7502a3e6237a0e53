namespace XlInterface
{
    /// <summary>Interface for a Name object in Microsoft Excel.</summary>
    public interface IName
    {
        /// <summary>Gets the name identifier of a <see cref="IName"/>.</summary>
        NameIdentifier NameIdentifier { get; }

        /// <summary>Gets and sets the name identifier of a <see cref="IName"/>.</summary>
        string Identifier { get; set; }

        /// <summary>Gets a bool indicting whether the <see cref="IName"/> is workbook or worksheet scoped.</summary>
        bool IsWorkbookScoped { get; }

        /// <summary>Gets and sets the value the <see cref="IName"/> refers to.</summary>
        string RefersTo { get; set; }

        /// <summary>Gets and sets the value the <see cref="IName"/> refers to.</summary>
        object RefersToValue { get; set; }

        /// <summary>Gets and sets the the <see cref="IRange"/> that the <see cref="IName"/> refers to.</summary>
        IRange RefersToRange { get; set; }

        /// <summary>Gets a bool indicating whether the <see cref="IName"/> refers to an external link.</summary>
        bool IsReferredAreaExternalLink { get; }

        /// <summary>Gets and sets if the <see cref="IName"/> is visible.</summary>
        bool Visible { get; set; }

        /// <summary>Gets the <see cref="IWorkbook"/> where the <see cref="IName"/> is used.</summary>
        IWorkbook Workbook { get; }

        /// <summary>Deletes the <see cref="IName"/>.</summary>
        void Delete();
    }

    /// <inheritdoc />
    public interface IName<TName> : IName
    {
        /// <summary>
        /// Typed access to this name as TName. When IsWorkbookScoped is false the name belongs to
        /// one worksheet. IWorkbook.GetNamedItem then needs that worksheet's name to find it.
        /// </summary>
        TName Self { get; }
    }
}
