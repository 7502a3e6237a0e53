// Stands in for the Office shared library parts the toolkit uses (Microsoft.Office.Core): COM add-ins, document
// properties, custom XML parts, the ribbon's control size. Plain in-memory objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5
    }

    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
    }

    public interface COMAddIn
    {
        string Description { get; set; }
        string ProgId { get; }
        bool Connect { get; set; }
    }

    /// <summary>The add-ins loaded beside the toolkit: the stand-in loads none.</summary>
    public class COMAddInsClass : COMAddIns
    {
        public int Count => 0;

        public IEnumerator GetEnumerator() => Enumerable.Empty<COMAddIn>().GetEnumerator();
    }

    public interface DocumentProperties : IEnumerable
    {
        int Count { get; }
        DocumentProperty this[object Index] { get; }
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    public interface DocumentProperty
    {
        string Name { get; }
        dynamic Value { get; set; }
        void Delete();
    }

    /// <summary>A workbook's built-in or custom document properties, by name (or 1-based index).</summary>
    public class DocumentPropertiesClass : DocumentProperties
    {
        internal List<DocumentPropertyClass> Items { get; } = new List<DocumentPropertyClass>();

        public int Count => Items.Count;

        /// <summary>
        /// Unlike Office, a name that matches no property gives null here instead of raising an
        /// error.
        /// </summary>
        public DocumentProperty this[object Index] =>
            Index is int i ? Items[i - 1] : Items.FirstOrDefault(p => string.Equals(p.Name, Index?.ToString(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Only Name and Value are used: Type, LinkToContent and LinkSource are ignored, and the
        /// value is stored without conversion, while Office stores it with the type given.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            var property = new DocumentPropertyClass(this, Name) { Value = Value };
            Items.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class DocumentPropertyClass : DocumentProperty
    {
        private readonly DocumentPropertiesClass _owner;

        public DocumentPropertyClass(DocumentPropertiesClass owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        public string Name { get; }

        public dynamic Value { get; set; }

        public void Delete() => _owner.Items.Remove(this);
    }

    public interface CustomXMLParts : IEnumerable
    {
        int Count { get; }
        CustomXMLPart this[object Index] { get; }
        CustomXMLPart Add(string XML = "", object SchemaCollection = null);
    }

    public interface CustomXMLPart
    {
        string Id { get; }
        string XML { get; }
        void Delete();
    }

    public class CustomXMLPartsClass : CustomXMLParts
    {
        internal List<CustomXMLPartClass> Items { get; } = new List<CustomXMLPartClass>();

        public int Count => Items.Count;

        public CustomXMLPart this[object Index] => Index is int i ? Items[i - 1] : Items.FirstOrDefault(p => p.Id == Index?.ToString());

        /// <summary>
        /// The text is stored without being parsed, so malformed XML is accepted here, while Office
        /// rejects it.
        /// </summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            var part = new CustomXMLPartClass(this, XML);
            Items.Add(part);
            return part;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class CustomXMLPartClass : CustomXMLPart
    {
        private readonly CustomXMLPartsClass _owner;

        public CustomXMLPartClass(CustomXMLPartsClass owner, string xml)
        {
            _owner = owner;
            XML = xml;
        }

        public string Id { get; } = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";

        public string XML { get; }

        public void Delete() => _owner.Items.Remove(this);
    }
}
