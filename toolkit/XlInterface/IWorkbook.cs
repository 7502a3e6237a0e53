using System;
using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Base interface for representing a Workbook in Excel.</summary>
    public interface IWorkbook : IDisposable, ICloneable
    {
        /// <summary>Gets the application.</summary>
        IApplication Application { get; }

        /// <summary>Gets the full name of a <see cref="IWorkbook"/>.</summary>
        string FullName { get; }

        /// <summary>Gets if the <see cref="IWorkbook"/> contains any external links.</summary>
        bool HasExternalLinks { get; }

        /// <summary>Gets the name of the <see cref="IWorkbook"/>.</summary>
        string Name { get; }

        /// <summary>Gets or sets the author of a <see cref="IWorkbook"/>.</summary>
        string Author { get; set; }

        /// <summary>Determine if workbook is read only.</summary>
        bool IsReadOnly { get; }

        /// <summary>Gets and sets if the workbook has a vertical scroll bar visible.</summary>
        bool VerticalScrollbarVisible { get; set; }

        /// <summary>Gets and sets if a workbook has a horizontal scroll bar visible.</summary>
        bool HorizontalScrollbarVisible { get; set; }

        /// <summary>Gets and sets if a workbook has a tabs visible.</summary>
        bool TabsVisible { get; set; }

        /// <summary>Gets a object representing the macros written for a workbook.</summary>
        IVbaModules VbaModules { get; }

        /// <summary>Gets or sets if the workbook is synchronously recalculated when it is opened.</summary>
        bool RecalculateOnOpen { get; set; }

        /// <summary>Gets if a <see cref="IWorkbook"/> is protected.</summary>
        bool Protected { get; }

        /// <summary>Activates the workbook.</summary>
        void Activate();

        /// <summary>Closes <see cref="IWorkbook"/>.</summary>
        /// <param name="saveWork">Saves the workbook when closed to disk.</param>
        void Close(bool saveWork);

        /// <summary>Saves a workbook to the same filename, format, and location with which it was originally saved.</summary>
        void Save();

        /// <summary>
        /// Saves as Save() does, to the file's original name, format and location. The flag has the
        /// same name and type as the RecalculateOnOpen property, which controls whether the
        /// workbook is recalculated synchronously when opened. Passing it here lets a caller choose
        /// that setting in the same call as the save.
        /// </summary>
        void Save(bool recalculateOnOpen);

        /// <summary>Saves <see cref="IWorkbook"/> as comma delineated file (.csv) with given file name.</summary>
        /// <param name="fullFileName">Full path of the file.</param>
        void SaveAsCsv(string fullFileName);

        /// <summary>Saves a <see cref="IWorkbook"/> as a .xlsx file.</summary>
        /// <param name="fullFileName">Full path of the file.</param>
        void SaveAsXlsx(string fullFileName);

        /// <summary>Saves a <see cref="IWorkbook"/> with another name without overriding the orginal <see cref="IWorkbook"/>.</summary>
        /// <param name="fullFileName">Full path of the file.</param>
        void SaveCopyAs(string fullFileName);

        /// <summary>Adds a <see cref="IWorksheet"/> to the <see cref="IWorkbook"/>.</summary>
        IWorksheet AddNewWorksheet();

        /// <summary>Adds a worksheet to the <see cref="IWorkbook"/> with a given name.</summary>
        /// <param name="worksheetName">Name of the worksheet to create.</param>
        IWorksheet AddNewWorksheet(string worksheetName);

        /// <summary>Checks if a <see cref="IWorksheet"/> exists in <see cref="IWorkbook"/>.</summary>
        /// <param name="worksheetName">Name of the worksheet.</param>
        bool CheckWorksheetExists(string worksheetName);

        /// <summary>Gets a worksheet in a workbook by name.</summary>
        /// <param name="worksheetName">Name of the worksheet to get.</param>
        IWorksheet GetWorksheet(string worksheetName);

        /// <summary>Gets a worksheet given a index.</summary>
        /// <param name="worksheetIndex">Index of worksheet, starting at 1.</param>
        IWorksheet GetWorksheet(int worksheetIndex);

        /// <summary>Gets all the worksheets in a <see cref="IWorkbook"/>.</summary>
        IEnumerable<IWorksheet> GetWorksheets();

        /// <summary>Moves one <see cref="IWorksheet"/> to one position to another.</summary>
        /// <param name="worksheetToMoveIndex">Index of worksheet to move.</param>
        /// <param name="newPositionIndex">Index of new place of the worksheet.</param>
        void MoveWorksheet(int worksheetToMoveIndex, int newPositionIndex);

        /// <summary>Moves one worksheet to one position to another.</summary>
        /// <param name="worksheetToMove">Worksheet to move.</param>
        /// <param name="newPositionIndex">Index of new place of the worksheet.</param>
        void MoveWorksheet(IWorksheet worksheetToMove, int newPositionIndex);

        /// <summary>Adds a name for a region of cells in a given workbook.</summary>
        /// <param name="identifier">Name of name object.</param>
        /// <param name="refersToValue">Value of name object.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddNameByRefersToValue(string identifier, string refersToValue, bool overrideExistingName = false);

        /// <summary>Adds a <see cref="IName"/> for a <see cref="IRange"/> of cells in a given <see cref="IWorkbook"/>.</summary>
        /// <param name="identifier">Name of <see cref="IName"/> object.</param>
        /// <param name="refersTo">Value the<see cref="IName"/> should refer to.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddName(string identifier, string refersTo, bool overrideExistingName = false);

        /// <summary>Adds a <see cref="IName"/> for a <see cref="IRange"/> of cells in a given <see cref="IWorkbook"/>.</summary>
        /// <param name="identifier">Name of <see cref="IName"/> object.</param>
        /// <param name="refersTo">Value the<see cref="IName"/> should refer to.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddName(string identifier, IRange refersTo, bool overrideExistingName = false);

        /// <summary>Adds a <see cref="IName"/> for a <see cref="IRange"/> of cells in a given <see cref="IWorkbook" />.</summary>
        /// <param name="identifier">Name of <see cref="IName"/> object.</param>
        /// <param name="worksheetName">Worksheet to create the <see cref="IName"/> in.</param>
        /// <param name="refersTo">Value the<see cref="IName"/> should refer to.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddName(string identifier, string worksheetName, IRange refersTo, bool overrideExistingName = false);

        /// <summary>Adds a <see cref="IName"/> for a <see cref="IRange"/> of cells in a given <see cref="IWorkbook"/>.</summary>
        /// <param name="identifier">Name of <see cref="IName"/> object.</param>
        /// <param name="worksheetName">Worksheet to create the <see cref="IName"/> in.</param>
        /// <param name="refersTo">Value the<see cref="IName"/> should refer to.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddName(string identifier, string worksheetName, string refersTo, bool overrideExistingName = false);

        /// <summary>Gets a list of all the <see cref="IName"/> in a <see cref="IWorkbook"/>.</summary>
        IEnumerable<IName> GetNames();

        /// <summary>Gets a <see cref="IName"/> object with the name <paramref name="name"/>. If it is worksheetScope <see cref="IName" />, pass the <paramref name="worksheetName" />.</summary>
        /// <param name="name">Name of <see cref="IName"/> to retrieve.</param>
        /// <param name="worksheetName">Worksheet name containint the <see cref="IName"/>.</param>
        IName GetNamedItem(string name, string worksheetName = null);

        /// <summary>Gets a <see cref="IRange"/> by the <paramref name="rangeName" /> supplied.</summary>
        /// <param name="rangeName">The name of the <see cref="IName"/> to get the <see cref="IRange"/> by.</param>
        IRange GetRangeByName(string rangeName);

        /// <summary>Gets a <see cref="IRange"/> by the <paramref name="rangeName" /> supplied. If <see cref="IRange"/> null, throws an exception.</summary>
        /// <param name="rangeName">The name of the <see cref="IName"/> to get the <see cref="IRange"/> by.</param>
        /// <param name="worksheetName">If the range to search is worksheet-scoped, specify this to look within the worksheet.</param>
        IRange GetNotNullRangeByName(string rangeName, string worksheetName = null);

        /// <summary>Gets a range from a specific spot.</summary>
        /// <param name="address">Address of the range.</param>
        IRange GetRangeByAddress(string address);

        /// <summary>Checks if a given <see cref="IName"/> exists in the <see cref="IWorkbook"/>.</summary>
        /// <param name="name">Name of the <see cref="IName"/> to check.</param>
        bool CheckNameExists(string name);

        /// <summary>Gets a value in a <see cref="IRange"/> by the <paramref name="name" /> of the <see cref="IName"/> supplied.</summary>
        /// <param name="name">Name of the <see cref="IName"/> to get the value by.</param>
        object GetValueByName(string name);

        /// <summary>Adds or updates a <see cref="IName"/> given a full name and a value to refer it's value to.</summary>
        /// <param name="fullIdentifier">Name of the <see cref="IName"/> object.</param>
        /// <param name="refersTo">Value or string the <see cref="IName"/> should refer to.</param>
        /// <param name="overrideExistingName">If true, will override an existingly named <see cref="IName"/>.</param>
        IName AddOrUpdateName(string fullIdentifier, string refersTo, bool overrideExistingName = false);

        /// <summary>Removes named ranges by name.</summary>
        /// <param name="names">A list of the names of the ranges to be removed.</param>
        void RemoveNames(string[] names);

        /// <summary>Gets the custom XMLdata element in the <see cref="IWorkbook"/>.</summary>
        /// <param name="name">The name of the custom XML data to get.</param>
        string GetCustomXMLData(string name);

        /// <summary>Adds a custom XML part with the given name.</summary>
        /// <param name="name">The name of the custom XML part to add.</param>
        /// <param name="value">The value of the custom XML part.</param>
        void AddCustomXMLData(string name, string value);

        /// <summary>Adds a custom XML part.</summary>
        /// <param name="xmlFilePath">The custom XML part to add.</param>
        void AddCustomXMLData(string xmlFilePath);

        /// <summary>Removes the custom XML data.</summary>
        /// <param name="name">The name of the custom XML data to remove.</param>
        void RemoveCustomXMLData(string name);

        /// <summary>Gets the id of the CustomXMLPart with the supplied name.</summary>
        /// <param name="name">The name of the custom XML part whose id is retrieved.</param>
        string GetCustomXMLPartIdByName(string name);

        /// <summary>Creates or updates a custom document property.</summary>
        /// <param name="key">The key of the property.</param>
        /// <param name="value">The value of the property.</param>
        void AddCustomDocumentProperty(string key, string value);

        /// <summary>Gets the custom document properties.</summary>
        /// <param name="key">The key of document property to retrieve.</param>
        string GetCustomDocumentProperty(string key);

        /// <summary>Gets or sets the <see cref="IBuiltInWorkbookProperties"/> of a <see cref="IWorkbook"/>.</summary>
        IBuiltInWorkbookProperties BuiltInProperties { get; set; }

        /// <summary>Removes external links.</summary>
        /// <param name="externalRef">External reference to unlink.</param>
        void RemoveExternalLinks(string externalRef);

        /// <summary>Copies a range of worksheets to the specified location.</summary>
        /// <param name="worksheetNames">Names of the worksheets to be copied.</param>
        /// <param name="destinationWorkbook">The workbook where sheets will be copied to.</param>
        /// <param name="beforeSheet">The sheet before which copied sheets will be located. Must be null if <paramref name="afterSheet"/> is not null.</param>
        /// <param name="afterSheet">The sheet after which copied sheets will be located. Must be null if <paramref name="beforeSheet"/> is not null.</param>
        void CopySheets(IList<string> worksheetNames, IWorkbook destinationWorkbook, IWorksheet beforeSheet = null, IWorksheet afterSheet = null);
    }

    /// <inheritdoc />
    public interface IWorkbook<TWorkbook> : IWorkbook
    {
        /// <summary>
        /// Typed access to this workbook as TWorkbook. Application returns the non-generic
        /// IApplication. Code that needs the typed application must go through
        /// IApplication&lt;TApplication&gt;.Self instead. The generic form still inherits
        /// IDisposable and ICloneable.
        /// </summary>
        TWorkbook Self { get; }
    }
}
