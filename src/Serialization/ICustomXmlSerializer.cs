/*
 * Lets a type write itself to XML and restore itself from an XmlNode.
 */
using System.Xml;

namespace Dornebex.Noah.Lib.Serialization
{
    public interface ICustomXmlSerializer
    {
        void Serialize(CustomXmlSerializer xml);
        void Deserialize(CustomXmlDeserializer xml, XmlNode node);
    }
}
