/*
 * Wraps an Excel Interop workbook behind IWorkbook and forwards most members to the COM object
 * held in Self. It translates COM failures into the toolkit's own exceptions
 * (WorksheetDoesntExistException, NameNotAddedException, CannotSaveFileException) or into null
 * results. Name handling runs through one path: the AddName overloads build a possibly
 * sheet-qualified identifier and pass it to HandleAddName, which relies on GetNamedItem via
 * CheckNameExists. Custom XML parts are found by deserializing each part into a CustomXMLObject
 * and comparing its Name. Two wrappers count as equal when they hold the same underlying COM
 * workbook reference.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using Office = Microsoft.Office.Interop.Excel;

using XlInterface;
using XlInterface.Exceptions;
using System.Collections.Generic;
using XlInterface.Utility.DataObjects;
using XlInterface.Utility.Extensions;
using Microsoft.Office.Interop.Excel;
using System.IO;
using Name = Microsoft.Office.Interop.Excel.Name;
using XlInterface.Utility;

namespace Interop
{
    /// <summary>
    /// Equality, hashing and both operators all compare the wrapped Office.Workbook reference, so
    /// two separate wrappers around the same COM workbook compare equal.
    /// </summary>
    public class Workbook : IWorkbook<Office.Workbook>, IEquatable<Workbook>
    {
        /// <summary>
        /// The application wrapper is built from the workbook's Parent, so Application always
        /// reflects the Excel instance that owns this workbook.
        /// </summary>
        public Workbook(Office.Workbook workbook)
        {
            Application = new Application(workbook.Parent);
            Self = workbook;
        }

        /// <summary>
        /// Null-conditional access lets either side be null: two null wrappers compare equal
        /// because both sides become null.
        /// </summary>
        public static bool operator ==(Workbook wb1, Workbook wb2)
        {
            return wb1?.Self == wb2?.Self;
        }

        public static bool operator !=(Workbook wb1, Workbook wb2)
        {
            return !(wb1?.Self == wb2?.Self);
        }

        public bool Equals(Workbook other)
        {
            return this.Self == other.Self;
        }

        /// <summary>
        /// The hash comes only from Self plus a fixed seed, which keeps it consistent with the
        /// Self-based equality above.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1674582993;
            hashCode = hashCode + EqualityComparer<Office.Workbook>.Default.GetHashCode(this.Self);
            return hashCode;
        }

        /// <summary>
        /// Any object that is not a Workbook becomes null through the cast, the null-conditional
        /// call yields null, and the comparison with true returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as Workbook)?.Equals(this) == true;
        }

        public virtual IApplication Application { get; }

        public virtual Office.Workbook Self { get; }

        public virtual string FullName => this.Self.FullName;

        /// <summary>
        /// True when LinkSources for Excel-type links returns something other than null; a workbook
        /// with no such links gets null back from Excel.
        /// </summary>
        public virtual bool HasExternalLinks => this.Self.LinkSources(Microsoft.Office.Interop.Excel.XlLink.xlExcelLinks) != null;

        public virtual bool IsReadOnly => this.Self.ReadOnly;

        public virtual string Name => this.Self.Name;

        public virtual string Author
        {
            get
            {
                return this.Self.Author;
            }
            set
            {
                this.Self.Author = value;
            }
        }

        /// <summary>
        /// COM collections are 1-based, so Windows[1] is the workbook's first window; the three
        /// scrollbar and tab properties read and write that window only.
        /// </summary>
        public bool VerticalScrollbarVisible
        {
            get => this.Self.Windows[1].DisplayVerticalScrollBar;
            set => this.Self.Windows[1].DisplayVerticalScrollBar = value;
        }

        public bool HorizontalScrollbarVisible
        {
            get => this.Self.Windows[1].DisplayHorizontalScrollBar;
            set => this.Self.Windows[1].DisplayHorizontalScrollBar = value;
        }

        public bool TabsVisible
        {
            get => this.Self.Windows[1].DisplayWorkbookTabs;
            set => this.Self.Windows[1].DisplayWorkbookTabs = value;
        }

        public IVbaModules VbaModules => throw new NotImplementedException();

        public bool RecalculateOnOpen
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// True when either workbook structure or windows are protected.
        /// </summary>
        public bool Protected
        {
            get
            {
                try
                {
                    return Self.ProtectStructure || Self.ProtectWindows;
                }
                catch (COMException exc) when (exc.ErrorCode == -2146827284)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Lazily yields a new Window wrapper for each Excel window as the caller enumerates, so
        /// nothing is wrapped until the sequence is read.
        /// </summary>
        public IEnumerable<IWindow> Windows
        {
            get
            {
                foreach (Office.Window window in this.Self.Windows)
                    yield return new Window(window);
            }
        }

        /// <summary>
        /// The getter builds a fresh wrapper on every read; the setter wraps the same COM
        /// collection and copies the supplied properties into it through SetProperties.
        /// </summary>
        public IBuiltInWorkbookProperties BuiltInProperties
        {
            get => new BuiltInPropertiesCollection(this.Self.BuiltinDocumentProperties);

            set => new BuiltInPropertiesCollection(this.Self.BuiltinDocumentProperties).SetProperties(value);
        }

        public virtual void Activate()
        {
            this.Self.Activate();
        }

        public virtual void Close(bool saveWork)
        {
            this.Self.Close(saveWork);
        }

        /// <summary>
        /// Disposing closes the workbook and discards unsaved changes, because Close is called with
        /// saveWork set to false.
        /// </summary>
        public virtual void Dispose()
        {
            this.Close(false);
        }

        public virtual void Save()
        {
            this.Self.Save();
        }

        public virtual void Save(bool recalculateOnOpen)
        {
            throw new NotImplementedException("The RecalculateOnOpen setting cannot be set through Interop. Please use the Aspose implementation instead.");
        }

        /// <summary>
        /// The extension is forced to .csv, so for example reports/q1.xlsx is saved as
        /// reports/q1.csv.
        /// </summary>
        public virtual void SaveAsCsv(string fullFileName)
        {
            fullFileName = Path.ChangeExtension(fullFileName, ".csv");
            var directory = Path.GetDirectoryName(fullFileName);
            // The target folder is created first when the path has one; a bare file name yields an
            // empty directory and skips creation.
            if (!String.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);
            // SaveAs takes twelve positional arguments; Missing.Value leaves each unused one at
            // Excel's default, and xlNoChange keeps the current access mode.
            this.Self.SaveAs(
                fullFileName,
                Microsoft.Office.Interop.Excel.XlFileFormat.xlCSV,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value);
        }

        public virtual void SaveAsXlsx(string fullFileName)
        {
            // As in SaveAsCsv, the extension is replaced, here with .xlsx, and the format passed
            // below is the Open XML workbook format.
            fullFileName = Path.ChangeExtension(fullFileName, ".xlsx");

            var directory = Path.GetDirectoryName(fullFileName);
            if (!String.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            this.Self.SaveAs(fullFileName,
                Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value,
                Missing.Value);
        }

        /// <summary>
        /// Unlike the SaveAs methods, the file name is used exactly as given, with no extension
        /// change.
        /// </summary>
        public virtual void SaveCopyAs(string fullFileName)
        {
            try
            {
                var directory = Path.GetDirectoryName(fullFileName);
                if (!String.IsNullOrWhiteSpace(directory))
                    Directory.CreateDirectory(directory);
                Self.SaveCopyAs(fullFileName);
            }
            catch(COMException)
            {
                throw new CannotSaveFileException(fullFileName);
            }
        }

        /// <summary>
        /// With every argument Missing, Excel places the new sheet at its default position, before
        /// the active sheet.
        /// </summary>
        public virtual IWorksheet AddNewWorksheet()
        {
            return new Worksheet(this.Self.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Office.Worksheet);
        }

        public virtual IWorksheet AddNewWorksheet(string worksheetName)
        {
            // The new sheet is created first and then renamed through the wrapper's Name property
            // in the object initializer.
            return new Worksheet(this.Self.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value) as Office.Worksheet) { Name = worksheetName };
        }

        /// <summary>
        /// Existence is tested by attempting the lookup, so this depends on GetWorksheet turning
        /// COM errors into WorksheetDoesntExistException.
        /// </summary>
        public virtual bool CheckWorksheetExists(string worksheetName)
        {
            try
            {
                this.GetWorksheet(worksheetName);
                return true;
            }
            catch (WorksheetDoesntExistException)
            {
                return false;
            }
        }

        public virtual IWorksheet GetWorksheet(string worksheetName)
        {
            try
            {
                // The name lookup goes through Sheets, while the index overload below goes through
                // Worksheets.
                return new Worksheet(this.Self.Sheets[worksheetName]);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new WorksheetDoesntExistException(worksheetName, this.Name);
            }
        }

        public virtual IWorksheet GetWorksheet(int worksheetIndex)
        {
            try
            {
                return new Worksheet(this.Self.Worksheets[worksheetIndex]);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new WorksheetDoesntExistException(worksheetIndex, this.Name);
            }
        }

        public virtual IEnumerable<IWorksheet> GetWorksheets()
        {
            foreach (Office.Worksheet worksheet in this.Self.Worksheets)
            { yield return new Worksheet(worksheet); }
        }

        public virtual IEnumerable<IName> GetNames()
        {
            foreach (Office.Name name in this.Self.Names)
            { yield return new global::Interop.Name(name, this); }
        }

        /// <summary>
        /// When a worksheet name is given and the name is not already qualified, the lookup becomes
        /// sheet-scoped: name Total with worksheet Data is looked up as Data!Total. A name that
        /// already contains '!' is looked up as written and the worksheet argument is ignored.
        /// </summary>
        public virtual IName GetNamedItem(string name, string worksheetName = null)
        {
            try
            {
                if (worksheetName != null && !name.Contains('!'))
                {
                    var dynamicIdentifier = worksheetName + '!' + name;
                    return new global::Interop.Name(this.Self.Names.Item(dynamicIdentifier), this);
                }

                return new global::Interop.Name(this.Self.Names.Item(name), this);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the workbook-level lookup is made, since no worksheet name is passed.
        /// </summary>
        public virtual bool CheckNameExists(string name)
        {
            return GetNamedItem(name) != null;
        }

        /// <summary>
        /// Gives null when the name does not exist; GetNotNullRangeByName throws
        /// NamedItemDoesNotExist in that case instead.
        /// </summary>
        public virtual IRange GetRangeByName(string rangeName)
        {
            return this.GetNamedItem(rangeName)?.RefersToRange;
        }

        public virtual IRange GetNotNullRangeByName(string rangeName, string worksheetName = null)
        {
            var namedItem = this.GetNamedItem(rangeName, worksheetName);
            if (namedItem == null)
                throw new NamedItemDoesNotExist(rangeName);
            return namedItem.RefersToRange;
        }

        /// <summary>
        /// The address is split by NameIdentifier into a worksheet part and an identifier part.
        /// Null is returned when there is no worksheet part or no sheet by that name, so an
        /// unqualified address never resolves.
        /// </summary>
        public virtual IRange GetRangeByAddress(string address)
        {
            var addressWorksheet = new NameIdentifier(address);
            if (String.IsNullOrEmpty(addressWorksheet.WorksheetName) || !CheckWorksheetExists(addressWorksheet.WorksheetName))
                return null;

            return this.GetWorksheet(addressWorksheet.WorksheetName).GetRange(addressWorksheet.Identifier);
        }

        public virtual object GetValueByName(string name)
        {
            return this.GetNamedItem(name)?.RefersToValue;
        }

        /// <summary>
        /// The sheet at worksheetToMoveIndex is placed before the sheet currently at
        /// newPositionIndex; both indices are 1-based.
        /// </summary>
        public virtual void MoveWorksheet(int worksheetToMoveIndex, int newPositionIndex)
        {
            try
            {
                this.Self.Worksheets[worksheetToMoveIndex].Move(this.Self.Sheets[newPositionIndex]);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new WorksheetDoesntExistException(worksheetToMoveIndex, this.Name);
            }
        }

        public virtual void MoveWorksheet(IWorksheet worksheetToMove, int newPositionIndex)
        {
            int worksheetToMoveIndex = GetWorksheetPosition(worksheetToMove.Name);
            // Zero is the not-found result of GetWorksheetPosition, which is safe as a marker
            // because sheet positions start at 1.
            if (worksheetToMoveIndex == 0)
                throw new WorksheetDoesntExistException(worksheetToMove.Name, this.Name);

            MoveWorksheet(worksheetToMoveIndex, newPositionIndex);
        }

        /// <summary>
        /// Scans positions 1 to the worksheet count, and returns the first whose name matches
        /// exactly or 0 when none does.
        /// </summary>
        private int GetWorksheetPosition(string worksheetName)
        {
            for (int i = 1; i <= GetWorksheets().Count(); i++)
            {
                if (GetWorksheet(i).Name == worksheetName)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// The value is wrapped into a string-constant formula, so refersToValue abc becomes
        /// ="abc".
        /// </summary>
        public IName AddNameByRefersToValue(string identifier, string refersToValue, bool overrideExistingName = false)
        {
            return AddName(identifier, $"=\"{refersToValue}\"", overrideExistingName);
        }

        public IName AddName(string identifier, string refersTo, bool overrideExistingName = false)
        {
            return HandleAddName(identifier, refersTo, overrideExistingName);
        }

        /// <summary>
        /// COM errors from this path are also caught here and rethrown as NameNotAddedException for
        /// the identifier.
        /// </summary>
        public IName AddName(string identifier, IRange refersTo, bool overrideExistingName = false)
        {
            try
            {
                return HandleAddName(identifier, refersTo, overrideExistingName);
            }
            catch (COMException)
            {
                throw new NameNotAddedException(identifier);
            }
        }

        /// <summary>
        /// The sheet is checked using the name as passed, before any quoting. A sheet name
        /// containing a space is wrapped in single quotes, so identifier Total on sheet My Sheet
        /// becomes 'My Sheet'!Total, which makes the new name sheet-scoped.
        /// </summary>
        public IName AddName(string identifier, string worksheetName, string refersTo, bool overrideExistingName = false)
        {
            if (CheckWorksheetExists(worksheetName))
            {
                if (worksheetName.Contains(' '))
                {
                    if (!worksheetName.StartsWith("\'"))
                        worksheetName = '\'' + worksheetName;

                    if (!worksheetName.EndsWith("\'"))
                        worksheetName += '\'';
                }

                identifier = worksheetName + '!' + identifier;
                return AddName(identifier, refersTo, overrideExistingName);
            }
            else
            {
                throw new WorksheetDoesntExistException(worksheetName, this.Name);
            }
        }

        /// <summary>
        /// Same qualification and quoting as the string overload above, but the name is pointed at
        /// a range rather than a formula string.
        /// </summary>
        public IName AddName(string identifier, string worksheetName, IRange refersTo,
            bool overrideExistingName = false)
        {
            if (CheckWorksheetExists(worksheetName))
            {
                if (worksheetName.Contains(' '))
                {
                    if (!worksheetName.StartsWith("\'"))
                        worksheetName = '\'' + worksheetName;

                    if (!worksheetName.EndsWith("\'"))
                        worksheetName += '\'';
                }

                identifier = worksheetName + '!' + identifier;
                return AddName(identifier, refersTo, overrideExistingName);
            }
            else
            {
                throw new WorksheetDoesntExistException(worksheetName, this.Name);
            }
        }

        /// <summary>
        /// When the name exists and overrideExistingName is false, nothing is changed and null is
        /// returned. An existing name is reused only when overriding; a new name is first created
        /// with the empty-string formula ="" and then given its real target below.
        /// </summary>
        private IName HandleAddName(string identifier, object refersTo, bool overrideExistingName = false)
        {
            try
            {
                global::Interop.Name value = null;
                if (this.CheckNameExists(identifier))
                {
                    if (overrideExistingName)
                        value = new global::Interop.Name(this.Self.Names.Item(identifier), this);
                }
                else
                {
                    value = new global::Interop.Name(this.Self.Names.Add(identifier, "=\"\""), this);
                }

                if (value != null)
                {
                    // add name with a "=Sheet!cell" formula.
                    if (refersTo is Range range)
                    {
                        // The range's GetAddress result, called with true, true, true and false,
                        // gets a leading '=' to become the name's formula.
                        value.RefersTo = "=" + range.GetAddress(true, true, true, false);
                    }
                    else if (refersTo is string stringRefersTo)
                    {
                        value.RefersTo = stringRefersTo;
                    }
                }

                return value;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new NameNotAddedException(identifier);
            }
            catch (System.NullReferenceException)
            {
                throw new NameNotAddedException(identifier);
            }
        }

        public object Clone()
        {
            throw new NotImplementedException("Clone not implemented for Interop workbooks");
        }

        public IWindow NewWindow()
        {
            return new Window(this.Self.NewWindow());
        }

        /// <summary>
        /// Unlike HandleAddName, an existing name is always returned, and its formula is replaced
        /// only when overrideExistingName is true. A missing name is created directly with refersTo
        /// instead of a placeholder.
        /// </summary>
        public IName AddOrUpdateName(string fullIdentifier, string refersTo, bool overrideExistingName = false)
        {
            try
            {
                global::Interop.Name value = null;
                if (this.CheckNameExists(fullIdentifier))
                {
                    value = new global::Interop.Name(this.Self.Names.Item(fullIdentifier), this);
                    if (overrideExistingName)
                    {
                        value.RefersTo = refersTo;
                    }
                }
                else
                {
                    value = new global::Interop.Name(this.Self.Names.Add(fullIdentifier, refersTo), this);
                }

                return value;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new NameNotAddedException(fullIdentifier);
            }
            catch (System.NullReferenceException)
            {
                throw new NameNotAddedException(fullIdentifier);
            }
        }

        /// <summary>
        /// Names are deleted in array order; an unknown name makes Names.Item throw, and any names
        /// already deleted before it stay deleted.
        /// </summary>
        public void RemoveNames(string[] names)
        {
            foreach (string name in names)
            {
                new global::Interop.Name(this.Self.Names.Item(name), this).Delete();
            }
        }

        /// <summary>
        /// Parts are checked from index 1 upward, each XML string deserialized into a
        /// CustomXMLObject. The first part whose Name matches gives its Value, and an empty string
        /// is returned when nothing matches.
        /// </summary>
        public string GetCustomXMLData(string name)
        {
            if (this.Self.CustomXMLParts.Count > 0)
            {
                for (int i = 1; i <= this.Self.CustomXMLParts.Count; i++)
                {
                    var loadedXmlPart = this.Self.CustomXMLParts[i].XML;
                    if (loadedXmlPart != null)
                    {
                        var xmlProp = loadedXmlPart.FromXml<CustomXMLObject>();
                        if (xmlProp?.Name == name)
                        {
                            // The matching part's XML is read and deserialized a second time to
                            // get the Value.
                            return this.Self.CustomXMLParts[i].XML.FromXml<CustomXMLObject>()?.Value;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// No duplicate check is made, so adding the same name twice leaves two parts and
        /// GetCustomXMLData returns the first one.
        /// </summary>
        public void AddCustomXMLData(string name, string value)
        {
            var xmlData = new CustomXMLObject() { Name = name, Value = value };

            this.Self.CustomXMLParts.Add(xmlData.SerializeToXML());
        }

        /// <summary>
        /// The file must exist and its extension must equal .xml exactly, so a file ending in .XML
        /// is rejected; the file's text is then added unchanged as a new part.
        /// </summary>
        public void AddCustomXMLData(string xmlFilePath)
        {
            if (!File.Exists(xmlFilePath))
            {
                throw new FileNotFoundException(xmlFilePath + " is not found");
            }

            var extension = Path.GetExtension(xmlFilePath);

            if (extension != ".xml")
            {
                throw new FileLoadException($"AddCustomXmlData expects an xml file, but the given file is {extension}");
            }

            var xmlData = File.ReadAllText(xmlFilePath);

            this.Self.CustomXMLParts.Add(xmlData);
        }

        /// <summary>
        /// Deletes only the first part whose deserialized Name matches, and returns right after;
        /// nothing happens when no part matches.
        /// </summary>
        public void RemoveCustomXMLData(string name)
        {
            if (this.Self.CustomXMLParts.Count > 0)
            {
                for (int i = 1; i <= this.Self.CustomXMLParts.Count; i++)
                {
                    var loadedXmlPart = this.Self.CustomXMLParts[i].XML;
                    if (loadedXmlPart != null)
                    {
                        var xmlProp = loadedXmlPart.FromXml<CustomXMLObject>();
                        if (xmlProp?.Name == name)
                        {
                            this.Self.CustomXMLParts[i].Delete();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same first-match scan as GetCustomXMLData but returns the part's Id, or an
        /// empty string when no part matches.
        /// </summary>
        public string GetCustomXMLPartIdByName(string name)
        {
            if (this.Self.CustomXMLParts.Count > 0)
            {
                for (int i = 1; i <= this.Self.CustomXMLParts.Count; i++)
                {
                    var loadedXmlPart = this.Self.CustomXMLParts[i].XML;
                    if (loadedXmlPart != null)
                    {
                        var xmlProp = loadedXmlPart.FromXml<CustomXMLObject>();
                        if (xmlProp?.Name == name)
                            return this.Self.CustomXMLParts[i].Id;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// An existing property with this key is deleted and added again, so the call replaces both
        /// its value and its type. The property is stored as a string and is not linked to content.
        /// </summary>
        public void AddCustomDocumentProperty(string key, string value)
        {
            dynamic customDocumentProperties = this.Self.CustomDocumentProperties;

            if (this.CustomDocumentPropertyExists(key))
            {
                customDocumentProperties[key].Delete();
            }

            customDocumentProperties.Add(key, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, value);
        }

        /// <summary>
        /// Null when the key is absent; otherwise the property value's string form, or null when
        /// that value is null.
        /// </summary>
        public string GetCustomDocumentProperty(string key)
        {
            dynamic customDocumentProperties = this.Self.CustomDocumentProperties;

            return this.CustomDocumentPropertyExists(key) ? customDocumentProperties[key].Value?.ToString() : null;
        }

        /// <summary>
        /// Walks the COM property collection by late-bound reflection, reading Count, then Item(i)
        /// for i from 1 to Count, then each item's Name.
        /// </summary>
        private bool CustomDocumentPropertyExists(string propName)
        {
            dynamic customDocumentProperties = this.Self.CustomDocumentProperties;

            Type type = customDocumentProperties.GetType();

            var countOfProperties = type.InvokeMember(
              "Count",
              System.Reflection.BindingFlags.GetProperty,
              null,
              customDocumentProperties,
              new object[] { }
          );

            // Count is parsed from its string form, and a count that fails to parse is treated as
            // no properties at all.
            if (!int.TryParse(countOfProperties.ToString(), out int count))
            {
                return false;
            }

            for (int i = 1; i <= count; i++)
            {
                var item = type.InvokeMember(
                     "Item",
                     System.Reflection.BindingFlags.GetProperty,
                     null,
                     customDocumentProperties,
                     new object[] { i }
                 );

                var name = type.InvokeMember(
                     "Name",
                     System.Reflection.BindingFlags.GetProperty,
                     null,
                     item,
                     new object[] { }
                 );

                // Names are compared with ==, so the match is exact and case-sensitive.
                if (propName == name.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveExternalLinks(string externalRef)
        {
            throw new NotImplementedException();
        }

        public void CopySheets(IList<string> worksheetNames, IWorkbook targetWorkbook, IWorksheet beforeSheet = null,
            IWorksheet afterSheet = null)
        {
            // The target's Application is cast to the concrete Interop Application type; copying
            // is refused unless both workbooks share the same Excel application object reference.
            if (!Object.ReferenceEquals(this.Self.Application, ((Application)targetWorkbook.Application).Self.Application))
            {
                throw new InvalidOperationException("Both workbooks must belong to the same Excel instance.");
            }

            try
            {
                // Interactive is switched on when it was off, and it is not set back afterwards.
                if (!this.Self.Application.Interactive)
                {
                    this.Self.Application.Interactive = true;
                }

                // Alerts, events and screen updating are turned off for the copy. The finally
                // block sets all three back to true whatever they were before.
                this.Self.Application.DisplayAlerts = false;
                this.Self.Application.EnableEvents = false;
                this.Self.Application.ScreenUpdating = false;

                // The names are passed as one object array, so all listed sheets are copied
                // together in a single call. Before and After are resolved by sheet name in the
                // target workbook; when both are Missing, Excel places the copies in a new
                // workbook.
                this.Self.Sheets[worksheetNames.Cast<object>().ToArray()].Copy(
                    Before: beforeSheet == null ? Missing.Value : ((Workbook)targetWorkbook).Self.Sheets[beforeSheet.Name],
                    After: afterSheet == null ? Missing.Value : ((Workbook)targetWorkbook).Self.Sheets[afterSheet.Name]
                    );
            }
            finally
            {
                this.Self.Application.DisplayAlerts = true;
                this.Self.Application.EnableEvents = true;
                this.Self.Application.ScreenUpdating = true;
            }
        }
    }
}
