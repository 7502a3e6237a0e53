using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace XlInterface.Utility.Extensions
{
    /// <summary>Reads and writes objects as the XML of a workbook's custom XML parts.</summary>
    public static class XmlExtensions
    {
        /// <summary>The object the XML holds; default when the XML is of another kind.</summary>
        public static T FromXml<T>(this string xml)
        {
            // Null or empty input returns default rather than a parser error.
            if (string.IsNullOrEmpty(xml))
            {
                return default;
            }
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // CanDeserialize checks the root element against T, so XML for another type
                // returns default. Malformed XML still throws.
                if (!serializer.CanDeserialize(reader))
                {
                    return default;
                }
                return (T)serializer.Deserialize(reader);
            }
        }

        public static string SerializeToXML(this object value)
        {
            // Uses the runtime type, so a derived object is written with its own members. A null
            // value throws here.
            var serializer = new XmlSerializer(value.GetType());
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16, and XmlSerializer writes that into the XML declaration.
        /// This writer makes the declaration say UTF-8.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
