/*
 * Holds the drop-shadow settings of an arrow, turns them into a WPF DropShadowEffect, and writes
 * and reads them as child elements through the custom XML serializer. A shadow saved without a
 * colour reads back with a null Color, so it keeps following the stroke colour.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml;
using Dornebex.Noah.Lib.Serialization;

namespace Dornebex.Noah.Lib
{
    /// <summary>
    /// Drop shadow settings of an arrow.
    /// </summary>
    public class AnotationShadow : ICustomXmlSerializer
    {
        public double Direction { get; set; }
        public double BlurRadius { get; set; }
        public double ShadowDepth { get; set; }
        public double Opacity { get; set; }

        /// <summary>
        /// Null when a saved shadow holds no colour; GetShadow then uses the stroke colour.
        /// </summary>
        public Color? Color { get; set; }

        public DropShadowEffect GetShadow(Color stroke)
        {
            return new DropShadowEffect
            {
                Direction = Direction,
                BlurRadius = BlurRadius,
                ShadowDepth = ShadowDepth,
                Opacity = Opacity,
                Color = Color ?? stroke,
            };
        }

        public void Serialize(CustomXmlSerializer xml)
        {
            xml.WriteDouble("direction", Direction);
            xml.WriteDouble("blurRadius", BlurRadius);
            xml.WriteDouble("shadowDepth", ShadowDepth);
            xml.WriteDouble("opacity", Opacity);
            // Leaving the element out is what gives a reloaded shadow a null Color again.
            if (Color.HasValue)
                xml.WriteColor("color", Color.Value);
        }

        public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
        {
            Direction = xml.ReadDouble("direction", node) ?? 0;
            BlurRadius = xml.ReadDouble("blurRadius", node) ?? 0;
            ShadowDepth = xml.ReadDouble("shadowDepth", node) ?? 0;
            // Missing numbers read as 0, except Opacity, which reads as 1 so a shadow saved
            // without it is fully opaque.
            Opacity = xml.ReadDouble("opacity", node) ?? 1;
            Color = xml.ReadColor("color", node);
        }
    }
}
