// Stands in for Aspose.Cells.Properties: the workbook's built-in and custom document properties (ClosedXML's).
namespace Aspose.Cells.Properties
{
    using System.Linq;
    using ClosedXML.Excel;

    public class DocumentProperty
    {
        public string Name { get; internal set; }

        public object Value { get; internal set; }

        public override string ToString() => Value?.ToString();
    }

    public class BuiltInDocumentPropertyCollection
    {
        private readonly XLWorkbook workbook;

        internal BuiltInDocumentPropertyCollection(XLWorkbook workbook)
        {
            this.workbook = workbook;
        }

        private XLWorkbookProperties P => workbook.Properties;

        public DocumentProperty this[string name]
        {
            get
            {
                // Only the names of this class's string properties resolve here, so a built-in
                // such as Keywords gives null. Aspose.Cells returns that as a document property.
                var property = typeof(BuiltInDocumentPropertyCollection).GetProperty(name);
                return property == null || property.PropertyType != typeof(string)
                    ? null
                    : new DocumentProperty { Name = name, Value = property.GetValue(this) };
            }
        }

        public string Title { get => P.Title; set => P.Title = value; }

        public string Comments { get => P.Comments; set => P.Comments = value; }

        public string ContentStatus { get => P.Status; set => P.Status = value; }

        public string Category { get => P.Category; set => P.Category = value; }

        public string Subject { get => P.Subject; set => P.Subject = value; }

        /// <summary>Kept in memory only: ClosedXML has no hyperlink base.</summary>
        public string HyperlinkBase { get; set; }

        public string Company { get => P.Company; set => P.Company = value; }

        public string Manager { get => P.Manager; set => P.Manager = value; }

        public string Author { get => P.Author; set => P.Author = value; }
    }

    public class CustomDocumentPropertyCollection
    {
        private readonly XLWorkbook workbook;

        internal CustomDocumentPropertyCollection(XLWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count => workbook.CustomProperties.Count();

        public DocumentProperty this[string name]
        {
            get
            {
                var property = workbook.CustomProperties.FirstOrDefault(p => p.Name == name);
                return property == null ? null : new DocumentProperty { Name = name, Value = property.Value };
            }
        }

        public bool Contains(string name) => workbook.CustomProperties.Any(p => p.Name == name);

        public DocumentProperty Add(string name, string value)
        {
            workbook.CustomProperties.Add(name, value);
            return this[name];
        }

        public void Remove(string name) => workbook.CustomProperties.Delete(name);
    }
}

namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Stands in for Aspose.Cells.Markup.CustomXmlPart: read from the file, kept in memory only.</summary>
    public class CustomXmlPart
    {
        public byte[] Data { get; set; }

        public byte[] SchemaData { get; set; }

        public string ID { get; set; } = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
    }

    public class CustomXmlPartCollection : IEnumerable<CustomXmlPart>
    {
        private readonly List<CustomXmlPart> parts = new List<CustomXmlPart>();

        public int Count => parts.Count;

        public CustomXmlPart this[int index] => parts[index];

        public int Add(byte[] data, byte[] schemaData)
        {
            parts.Add(new CustomXmlPart { Data = data, SchemaData = schemaData });
            return parts.Count - 1;
        }

        public void RemoveAt(int index) => parts.RemoveAt(index);

        public CustomXmlPart SelectByID(string id) => parts.FirstOrDefault(p => p.ID == id);

        internal void CopyFrom(CustomXmlPartCollection source)
        {
            parts.Clear();
            parts.AddRange(source.parts.Select(p => new CustomXmlPart { Data = p.Data, SchemaData = p.SchemaData, ID = p.ID }));
        }

        public IEnumerator<CustomXmlPart> GetEnumerator() => parts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
