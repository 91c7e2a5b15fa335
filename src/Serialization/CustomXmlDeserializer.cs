using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Xml;

namespace Dornebex.Noah.Lib.Serialization
{
    /// <summary>
    /// Reads XML written by CustomXmlSerializer. The Read methods return null when the element or
    /// attribute is missing, so callers supply their defaults.
    /// </summary>
    public class CustomXmlDeserializer
    {
        private readonly XmlDocument document = new XmlDocument();

        public CustomXmlDeserializer(string xml)
        {
            document.LoadXml(xml);
        }

        /// <summary>
        /// Returns a new T read from the root element.
        /// </summary>
        public T Deserialize<T>() where T : ICustomXmlSerializer, new()
        {
            var result = new T();
            Deserialize(result);
            return result;
        }

        /// <summary>
        /// Reads the root element into an existing object.
        /// </summary>
        public void Deserialize(ICustomXmlSerializer target)
        {
            target.Deserialize(this, document.DocumentElement);
        }

        public string ReadString(string name, XmlNode node) => node[name]?.InnerText;

        public int? ReadInteger32(string name, XmlNode node) => ParseInteger(ReadString(name, node));

        public double? ReadDouble(string name, XmlNode node) => ParseDouble(ReadString(name, node));

        public Color? ReadColor(string name, XmlNode node)
        {
            var text = ReadString(name, node);
            return text == null ? (Color?)null : (Color)ColorConverter.ConvertFromString(text);
        }

        public double? ReadAttributeDouble(string name, XmlNode node) => ParseDouble(node.Attributes?[name]?.Value);

        public int? ReadAttributeInteger(string name, XmlNode node) => ParseInteger(node.Attributes?[name]?.Value);

        /// <summary>
        /// Returns null when the element is missing.
        /// </summary>
        public T ReadObject<T>(string name, XmlNode node) where T : class, ICustomXmlSerializer, new()
        {
            var element = node[name];
            if (element == null)
            {
                return null;
            }
            var result = new T();
            result.Deserialize(this, element);
            return result;
        }

        /// <summary>
        /// Reads each itemElementName element of the list element with readItem. Returns null when
        /// the list element is missing.
        /// </summary>
        public List<T> DeserializeEnumerable<T>(string name, string itemElementName, XmlNode node, Func<XmlNode, T> readItem)
        {
            var list = node[name];
            if (list == null)
            {
                return null;
            }
            var result = new List<T>();
            foreach (XmlNode item in list.SelectNodes(itemElementName))
            {
                result.Add(readItem(item));
            }
            return result;
        }

        private static int? ParseInteger(string text) =>
            text == null ? (int?)null : int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);

        private static double? ParseDouble(string text) =>
            text == null ? (double?)null : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
