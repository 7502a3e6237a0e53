/*
 * Wraps an Aspose.Cells workbook behind the IWorkbook interface so workbook files can be read and
 * written without Excel. Members forward to the wrapped workbook in Self, creating new Worksheet
 * and Name wrappers on each call rather than caching them. Worksheet-scoped names are built and
 * looked up through the combined form NameIdentifier produces from identifier and worksheet.
 * Custom XML parts are found by deserializing each into CustomXMLObject and matching its Name, and
 * worksheet indexes and move positions from callers are one-based, converted to Aspose's
 * zero-based ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using XlInterface;
using XlInterface.Exceptions;
using XlInterface.Utility.DataObjects;
using XlInterface.Utility.Extensions;
using IWorksheet = XlInterface.IWorksheet;

namespace Aspose
{
    /// <summary>
    /// Represents an excel workbook file opened with Aspose.Cells (no Excel needed).
    /// </summary>
    public class Workbook : IWorkbook<Aspose.Cells.Workbook>
    {
        /// <summary>
        /// Creates a new workbook (one empty worksheet).
        /// </summary>
        public Workbook()
        {
            // The license is applied before the Aspose workbook is created; the wrapping
            // constructor below does not set it.
            new License().SetLicense();
            Self = new Aspose.Cells.Workbook();
        }

        /// <summary>
        /// Opens the workbook file at the path.
        /// </summary>
        public Workbook(string path)
        {
            new License().SetLicense();
            Self = new Aspose.Cells.Workbook(path);
        }

        public Workbook(Aspose.Cells.Workbook workbook)
        {
            Self = workbook;
        }

        /// <summary>
        /// Equals compares this by reference, and Clone wraps a different Aspose workbook, so a
        /// clone never equals its source.
        /// </summary>
        public Aspose.Cells.Workbook Self { get; }

        /// <summary>Two workbooks are the same when they wrap the same Aspose.Cells workbook.</summary>
        public override bool Equals(object obj) => obj is Workbook other && ReferenceEquals(Self, other.Self);

        public override int GetHashCode() => Self.GetHashCode();

        public IApplication Application => new Application(Self);

        /// <summary>
        /// A workbook not loaded from a file has no file name, so FullName and Name fall back to
        /// "Book1", and Save passes that as the path.
        /// </summary>
        public string FullName => Self.FileName ?? "Book1";

        public string Name => Path.GetFileName(FullName);

        public bool HasExternalLinks => Self.Worksheets.ExternalLinks.Count > 0;

        public string Author
        {
            get => Self.BuiltInDocumentProperties.Author;
            set => Self.BuiltInDocumentProperties.Author = value;
        }

        /// <summary>
        /// False when there is no file name or the file is not on disk; only the file's read-only
        /// attribute is checked, not workbook protection.
        /// </summary>
        public bool IsReadOnly => Self.FileName != null && File.Exists(Self.FileName) && new FileInfo(Self.FileName).IsReadOnly;

        public bool VerticalScrollbarVisible
        {
            get => Self.Settings.IsVScrollBarVisible;
            set => Self.Settings.IsVScrollBarVisible = value;
        }

        public bool HorizontalScrollbarVisible
        {
            get => Self.Settings.IsHScrollBarVisible;
            set => Self.Settings.IsHScrollBarVisible = value;
        }

        public bool TabsVisible
        {
            get => Self.Settings.ShowTabs;
            set => Self.Settings.ShowTabs = value;
        }

        public IVbaModules VbaModules => new VbaModules(Self.VbaProject.Modules);

        public bool RecalculateOnOpen
        {
            get => Self.Settings.FormulaSettings.CalculateOnOpen;
            set => Self.Settings.FormulaSettings.CalculateOnOpen = value;
        }

        public bool Protected => Self.IsWorkbookProtectedWithPassword;

        public IBuiltInWorkbookProperties BuiltInProperties
        {
            get => new BuiltInPropertiesCollection(Self.BuiltInDocumentProperties);
            // The getter returns a new wrapper each time; the setter copies the given properties
            // into the wrapped document properties through a temporary one.
            set => new BuiltInPropertiesCollection(Self.BuiltInDocumentProperties).SetProperties(value);
        }

        /// <summary>
        /// Nothing to activate: Aspose is a headless API with one workbook per instance.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// With saveWork set, a save that throws leaves Dispose uncalled because nothing catches
        /// the exception.
        /// </summary>
        public void Close(bool saveWork)
        {
            if (saveWork)
            {
                Save();
            }
            Dispose();
        }

        public void Dispose()
        {
            Self.Dispose();
        }

        public object Clone()
        {
            var copy = new Aspose.Cells.Workbook();
            copy.Copy(Self);
            return new Workbook(copy);
        }

        public void Save()
        {
            Self.Save(FullName);
        }

        /// <summary>
        /// The flag is written into the workbook settings before saving, so the saved file carries
        /// it.
        /// </summary>
        public void Save(bool recalculateOnOpen)
        {
            RecalculateOnOpen = recalculateOnOpen;
            Save();
        }

        public void SaveAsCsv(string fullFileName)
        {
            // Any extension is replaced, so "report.xlsx" is saved as "report.csv"; the target
            // folder is created first.
            fullFileName = Path.ChangeExtension(fullFileName, ".csv");
            CreateDirectoryOf(fullFileName);
            Self.Save(fullFileName, Aspose.Cells.SaveFormat.Csv);
        }

        public void SaveAsXlsx(string fullFileName)
        {
            fullFileName = Path.ChangeExtension(fullFileName, ".xlsx");
            CreateDirectoryOf(fullFileName);
            Self.Save(fullFileName, Aspose.Cells.SaveFormat.Xlsx);
        }

        public void SaveCopyAs(string fullFileName)
        {
            try
            {
                CreateDirectoryOf(fullFileName);
                using (var stream = File.Create(fullFileName))
                {
                    // The save format follows the extension, e.g. ".xlsx" or ".csv"; File.Create
                    // overwrites an existing file, and I/O failures such as a file open elsewhere
                    // surface as CannotSaveFileException with the path.
                    Self.Save(stream, Aspose.Cells.FileFormatUtil.ExtensionToSaveFormat(Path.GetExtension(fullFileName)));
                }
            }
            catch (IOException ex)
            {
                throw new CannotSaveFileException(fullFileName, ex);
            }
        }

        private static void CreateDirectoryOf(string fullFileName)
        {
            // A bare file name such as "out.xlsx" has an empty directory part and lands in the
            // current directory, so no folder is created for it.
            var directory = Path.GetDirectoryName(fullFileName);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public IWorksheet AddNewWorksheet()
        {
            return new Worksheet(Self.Worksheets[Self.Worksheets.Add()]);
        }

        public IWorksheet AddNewWorksheet(string worksheetName)
        {
            return new Worksheet(Self.Worksheets.Add(worksheetName));
        }

        public bool CheckWorksheetExists(string worksheetName)
        {
            // A null from the name indexer means no such sheet; GetWorksheet uses the same test to
            // throw WorksheetDoesntExistException.
            return Self.Worksheets[worksheetName] != null;
        }

        public IWorksheet GetWorksheet(string worksheetName)
        {
            var sheet = Self.Worksheets[worksheetName];
            if (sheet == null)
            {
                throw new WorksheetDoesntExistException(worksheetName, Name);
            }
            return new Worksheet(sheet);
        }

        public IWorksheet GetWorksheet(int worksheetIndex)
        {
            // The index is one-based: 1 maps to Aspose's sheet 0, while 0 or anything above the
            // sheet count throws.
            if (worksheetIndex < 1 || worksheetIndex > Self.Worksheets.Count)
            {
                throw new WorksheetDoesntExistException(worksheetIndex, Name);
            }
            return new Worksheet(Self.Worksheets[worksheetIndex - 1]);
        }

        public IEnumerable<IWorksheet> GetWorksheets()
        {
            foreach (Aspose.Cells.Worksheet sheet in Self.Worksheets)
            {
                yield return new Worksheet(sheet);
            }
        }

        /// <summary>
        /// Both positions are one-based: moving sheet 3 to position 1 calls MoveTo(0) on Aspose's
        /// third sheet.
        /// </summary>
        public void MoveWorksheet(int worksheetToMoveIndex, int newPositionIndex)
        {
            ((Worksheet)GetWorksheet(worksheetToMoveIndex)).Self.MoveTo(newPositionIndex - 1);
        }

        public void MoveWorksheet(IWorksheet worksheetToMove, int newPositionIndex)
        {
            ((Worksheet)GetWorksheet(worksheetToMove.Name)).Self.MoveTo(newPositionIndex - 1);
        }

        public IName AddNameByRefersToValue(string identifier, string refersToValue, bool overrideExistingName = false)
        {
            // Stores a constant rather than a range: the value is wrapped in quotes, so abc
            // becomes ="abc".
            return AddName(identifier, $"=\"{refersToValue}\"", overrideExistingName);
        }

        public IName AddName(string identifier, string refersTo, bool overrideExistingName = false)
        {
            return HandleAddName(identifier, refersTo, overrideExistingName);
        }

        public IName AddName(string identifier, IRange refersTo, bool overrideExistingName = false)
        {
            // The range's address, prefixed with "=", becomes the formula the name refers to.
            return HandleAddName(identifier, "=" + refersTo.GetAddress(true, true, false, true), overrideExistingName);
        }

        public IName AddName(string identifier, string worksheetName, IRange refersTo, bool overrideExistingName = false)
        {
            return AddName(ScopedIdentifier(identifier, worksheetName), refersTo, overrideExistingName);
        }

        public IName AddName(string identifier, string worksheetName, string refersTo, bool overrideExistingName = false)
        {
            return AddName(ScopedIdentifier(identifier, worksheetName), refersTo, overrideExistingName);
        }

        private string ScopedIdentifier(string identifier, string worksheetName)
        {
            // A scoped name can only be added for an existing sheet; otherwise the call throws
            // before anything is added.
            if (!CheckWorksheetExists(worksheetName))
            {
                throw new WorksheetDoesntExistException(worksheetName, Name);
            }
            return new NameIdentifier(identifier, worksheetName).FullIdentifier;
        }

        private IName HandleAddName(string identifier, string refersTo, bool overrideExistingName)
        {
            try
            {
                // An existing name is overwritten only with the override flag; without it nothing
                // changes and null is returned, not the existing name.
                var name = (Name)GetNamedItem(identifier);
                if (name == null)
                {
                    // Aspose's Add returns the new name's index; the name is created empty and its
                    // formula is set below.
                    name = new Name(Self.Worksheets.Names[Self.Worksheets.Names.Add(identifier)], this);
                }
                else if (!overrideExistingName)
                {
                    return null;
                }

                name.RefersTo = refersTo;
                return name;
            }
            catch (Exception ex) when (ex is Aspose.Cells.CellsException || ex is ArgumentException)
            {
                // Aspose and argument errors, for instance from an invalid identifier or formula,
                // are reported as NameNotAddedException carrying the identifier.
                throw new NameNotAddedException(identifier, ex);
            }
        }

        /// <summary>
        /// Unlike AddName, an existing name is returned rather than null when the override flag is
        /// off.
        /// </summary>
        public IName AddOrUpdateName(string fullIdentifier, string refersTo, bool overrideExistingName = false)
        {
            var name = GetNamedItem(fullIdentifier);
            if (name == null)
            {
                return AddName(fullIdentifier, refersTo);
            }
            if (overrideExistingName)
            {
                name.RefersTo = refersTo;
            }
            return name;
        }

        public IEnumerable<IName> GetNames()
        {
            foreach (Aspose.Cells.Name name in Self.Worksheets.Names)
            {
                yield return new Name(name, this);
            }
        }

        public IName GetNamedItem(string name, string worksheetName = null)
        {
            // The worksheet name is applied only to an unscoped identifier; a name already
            // containing '!' is looked up as given and worksheetName is ignored.
            if (worksheetName != null && !name.Contains('!'))
            {
                name = new NameIdentifier(name, worksheetName).FullIdentifier;
            }

            // A null here means not found, which GetRangeByName, GetValueByName, CheckNameExists
            // and RemoveNames turn into null, null, false and a skipped entry.
            var found = Self.Worksheets.Names[name];
            return found == null ? null : new Name(found, this);
        }

        public bool CheckNameExists(string name)
        {
            return GetNamedItem(name) != null;
        }

        public IRange GetRangeByName(string rangeName)
        {
            return GetNamedItem(rangeName)?.RefersToRange;
        }

        public IRange GetNotNullRangeByName(string rangeName, string worksheetName = null)
        {
            var name = GetNamedItem(rangeName, worksheetName);
            if (name == null)
            {
                // Unlike GetRangeByName, a missing name throws instead of returning null.
                throw new NamedItemDoesNotExist(rangeName);
            }
            return name.RefersToRange;
        }

        public IRange GetRangeByAddress(string address)
        {
            // The address is split like a scoped name, so "Sheet1!A1" gives sheet Sheet1 and range
            // A1; an address without a sheet, or naming an absent sheet, returns null.
            var addressWorksheet = new NameIdentifier(address);
            if (string.IsNullOrEmpty(addressWorksheet.WorksheetName) || !CheckWorksheetExists(addressWorksheet.WorksheetName))
            {
                return null;
            }
            return GetWorksheet(addressWorksheet.WorksheetName).GetRange(addressWorksheet.Identifier);
        }

        public object GetValueByName(string name)
        {
            return GetNamedItem(name)?.RefersToValue;
        }

        public void RemoveNames(string[] names)
        {
            foreach (var name in names)
            {
                GetNamedItem(name)?.Delete();
            }
        }

        private IEnumerable<(Aspose.Cells.CustomXmlPart part, CustomXMLObject data)> CustomXmlObjects()
        {
            // Every part is yielded, with null data when it does not deserialize, so positions in
            // this sequence match the CustomXmlParts indexes that RemoveCustomXMLData removes by.
            foreach (Aspose.Cells.CustomXmlPart part in Self.CustomXmlParts)
            {
                CustomXMLObject data = null;
                try
                {
                    // A leading byte-order mark left after decoding is trimmed before the text is
                    // deserialized.
                    data = Encoding.UTF8.GetString(part.Data).TrimStart('\uFEFF').FromXml<CustomXMLObject>();
                }
                catch (InvalidOperationException)
                {
                }
                yield return (part, data);
            }
        }

        public string GetCustomXMLData(string name)
        {
            // The first part with a matching name wins; when none matches the result is an empty
            // string, not null.
            return CustomXmlObjects().FirstOrDefault(p => p.data?.Name == name).data?.Value ?? string.Empty;
        }

        public void AddCustomXMLData(string name, string value)
        {
            var xmlData = new CustomXMLObject { Name = name, Value = value };
            // A new part is added on every call, even if one with this name exists;
            // GetCustomXMLData then still returns the earlier part's value.
            Self.CustomXmlParts.Add(Encoding.UTF8.GetBytes(xmlData.SerializeToXML()), null);
        }

        public void AddCustomXMLData(string xmlFilePath)
        {
            if (!File.Exists(xmlFilePath))
            {
                throw new FileNotFoundException(xmlFilePath + " is not found");
            }

            var extension = Path.GetExtension(xmlFilePath);
            // The comparison is exact and case-sensitive, so ".XML" is rejected as well.
            if (extension != ".xml")
            {
                throw new FileLoadException($"AddCustomXmlData expects an xml file, but the given file is {extension}");
            }

            Self.CustomXmlParts.Add(File.ReadAllBytes(xmlFilePath), null);
        }

        public void RemoveCustomXMLData(string name)
        {
            var parts = CustomXmlObjects().ToList();
            // Only the first part with the name is removed; its index is valid because
            // CustomXmlObjects yields every part in order.
            var index = parts.FindIndex(p => p.data?.Name == name);
            if (index >= 0)
            {
                Self.CustomXmlParts.RemoveAt(index);
            }
        }

        public string GetCustomXMLPartIdByName(string name)
        {
            return CustomXmlObjects().FirstOrDefault(p => p.data?.Name == name).part?.ID ?? string.Empty;
        }

        public void AddCustomDocumentProperty(string key, string value)
        {
            // Removing first lets the call replace an existing property's value.
            if (Self.CustomDocumentProperties.Contains(key))
            {
                Self.CustomDocumentProperties.Remove(key);
            }
            Self.CustomDocumentProperties.Add(key, value);
        }

        public string GetCustomDocumentProperty(string key)
        {
            return Self.CustomDocumentProperties[key]?.Value?.ToString();
        }

        public void RemoveExternalLinks(string externalRef)
        {
            // Walking backwards keeps unvisited indexes valid as RemoveAt shifts later links down;
            // a null reference removes every link, otherwise only links whose data source contains
            // the text.
            for (var i = Self.Worksheets.ExternalLinks.Count - 1; i >= 0; i--)
            {
                if (externalRef == null || Self.Worksheets.ExternalLinks[i].DataSource.Contains(externalRef))
                {
                    Self.Worksheets.ExternalLinks.RemoveAt(i);
                }
            }
        }

        public void CopySheets(IList<string> worksheetNames, IWorkbook destinationWorkbook, IWorksheet beforeSheet = null, IWorksheet afterSheet = null)
        {
            var destination = (Workbook)destinationWorkbook;
            // Copies go before beforeSheet, after afterSheet, or at the end; beforeSheet wins when
            // both are given.
            var position = beforeSheet != null
                ? ((Worksheet)beforeSheet).Self.Index
                : afterSheet != null ? ((Worksheet)afterSheet).Self.Index + 1 : destination.Self.Worksheets.Count;

            // Sheets are copied in the source workbook's order, not the list's; names not found
            // are skipped, and each copy takes the next position so the copies stay together.
            foreach (Aspose.Cells.Worksheet sheet in Self.Worksheets.Where(s => worksheetNames.Contains(s.Name)).ToList())
            {
                var copy = destination.Self.Worksheets.Add(sheet.Name);
                copy.Copy(sheet);
                copy.MoveTo(position++);
            }
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
