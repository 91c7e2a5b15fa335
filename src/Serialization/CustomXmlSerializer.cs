using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Media;
using System.Xml;

namespace Dornebex.Noah.Lib.Serialization
{
    /// <summary>
    /// Writes an ICustomXmlSerializer object as XML. Values are child elements of the element
    /// being written, or its attributes through the Attribute methods, which must come before any
    /// child element. Numbers are written in the invariant culture.
    /// </summary>
    public class CustomXmlSerializer
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly XmlWriter writer;

        public CustomXmlSerializer(bool indent)
        {
            writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true });
        }

        public void Serialize(ICustomXmlSerializer obj, string rootElementName)
        {
            WriteObject(rootElementName, obj);
        }

        public string GetXml()
        {
            writer.Flush();
            return text.ToString();
        }

        /// <summary>
        /// A null value writes nothing.
        /// </summary>
        public void WriteString(string name, string value)
        {
            if (value != null)
            {
                writer.WriteElementString(name, value);
            }
        }

        public void WriteInteger(string name, int value)
        {
            writer.WriteElementString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Without decimals the value is written so that it reads back exactly.
        /// </summary>
        public void WriteDouble(string name, double value, int? decimals = null)
        {
            writer.WriteElementString(name, FormatDouble(value, decimals));
        }

        /// <summary>
        /// Written as #AARRGGBB, for example #FF112233.
        /// </summary>
        public void WriteColor(string name, Color value)
        {
            writer.WriteElementString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The object writes itself inside the element; a null object writes nothing.
        /// </summary>
        public void WriteObject(string name, ICustomXmlSerializer value)
        {
            if (value != null)
            {
                writer.WriteStartElement(name);
                value.Serialize(this);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a list element holding one itemElementName element per item; writeItem writes
        /// inside that element.
        /// </summary>
        public void WriteEnumerable<T>(string name, IEnumerable<T> items, Action<T> writeItem, string itemElementName)
        {
            writer.WriteStartElement(name);
            foreach (var item in items)
            {
                writer.WriteStartElement(itemElementName);
                writeItem(item);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void WriteStartElement(string name)
        {
            writer.WriteStartElement(name);
        }

        public void WriteEndElement()
        {
            writer.WriteEndElement();
        }

        public void WriteAttributeDouble(string name, double value)
        {
            writer.WriteAttributeString(name, FormatDouble(value, null));
        }

        public void WriteAttributeInteger(string name, int value)
        {
            writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        private static string FormatDouble(double value, int? decimals) =>
            (decimals.HasValue ? Math.Round(value, decimals.Value) : value).ToString("R", CultureInfo.InvariantCulture);
    }
}
