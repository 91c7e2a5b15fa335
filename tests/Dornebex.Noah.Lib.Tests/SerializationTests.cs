/*
 * Round-trip tests of the custom XML serializer, of Files.ReadAllText on plain and gzip input, and
 * of AnotationPoint change notifications. Sample writes one value of each kind: an attribute, an
 * integer, a rounded double, a nested object and a list. It reads them back with defaults of -1,
 * so a read that silently fell back would show. Two fields it never writes check that missing
 * elements read back as null.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib.Tools;
using Xunit;

namespace Dornebex.Noah.Lib.Tests
{
    public class SerializationTests
    {
        private class Sample : ICustomXmlSerializer
        {
            public int Width;
            public int Count;
            public double Size;
            public AnotationPoint Origin;
            public List<AnotationPoint> Points;
            public int? MissingInteger;
            public List<AnotationPoint> MissingList;

            public void Serialize(CustomXmlSerializer xml)
            {
                // The attribute comes first because attributes must be written before any child
                // element of the open element.
                xml.WriteAttributeInteger("width", Width);
                xml.WriteInteger("count", Count);
                // Rounded to two decimals on write, so 16.456 is stored as 16.46, which the
                // round-trip assertion expects.
                xml.WriteDouble("size", Size, 2);
                xml.WriteObject("origin", Origin);
                // Each point writes its coordinates as x and y attributes of its own p element.
                xml.WriteEnumerable("points", Points, item => item.Serialize(xml), itemElementName: "p");
            }

            public void Deserialize(CustomXmlDeserializer xml, XmlNode node)
            {
                // The -1 defaults differ from every written value, so a failed read cannot pass
                // for a correct one.
                Width = xml.ReadAttributeInteger("width", node) ?? -1;
                Count = xml.ReadInteger32("count", node) ?? -1;
                Size = xml.ReadDouble("size", node) ?? -1;
                Origin = xml.ReadObject<AnotationPoint>("origin", node);
                Points = xml.DeserializeEnumerable("points", "p", node, itemNode =>
                {
                    var point = new AnotationPoint();
                    point.Deserialize(xml, itemNode);
                    return point;
                });
                MissingInteger = xml.ReadInteger32("missing", node);
                MissingList = xml.DeserializeEnumerable("missingList", "p", node, itemNode => new AnotationPoint());
            }
        }

        [Fact]
        public void ObjectWithPointsRoundTrips()
        {
            var sample = new Sample
            {
                Width = 800,
                Count = 3,
                Size = 16.456,
                Origin = new AnotationPoint(10, 20.5),
                Points = new List<AnotationPoint> { new AnotationPoint(1, 2), new AnotationPoint(0.1, 1e-7) },
            };
            var xml = new CustomXmlSerializer(true);
            xml.Serialize(sample, "sample");
            // 10 and 20.5 are written in the invariant culture without trailing zeros, as
            // attributes of a self-closing element.
            Assert.Contains("<origin x=\"10\" y=\"20.5\" />", xml.GetXml());

            var copy = new CustomXmlDeserializer(xml.GetXml()).Deserialize<Sample>();

            Assert.Equal(800, copy.Width);
            Assert.Equal(3, copy.Count);
            Assert.Equal(16.46, copy.Size);
            Assert.Equal(new AnotationPoint(10, 20.5), copy.Origin);
            // Points compare per coordinate, and 1e-7 survives because unrounded doubles are
            // written in round-trip format.
            Assert.Equal(sample.Points, copy.Points);
            Assert.Null(copy.MissingInteger);
            Assert.Null(copy.MissingList);
            // An empty root gives a null Origin, because ReadObject returns null for a missing
            // element.
            Assert.Null(new CustomXmlDeserializer("<sample/>").Deserialize<Sample>().Origin);
        }

        [Fact]
        public void ReadAllTextReadsPlainAndGzipStreams()
        {
            // é takes two bytes in UTF-8, so a wrong decoding would fail the comparison.
            var text = "<anotations width=\"800\">é</anotations>";
            var bytes = Encoding.UTF8.GetBytes(text);
            var gzipped = new MemoryStream();
            // The last argument keeps gzipped open after the compressor is disposed, and disposing
            // the compressor is what flushes the compressed data into it.
            using (var gzip = new GZipStream(gzipped, CompressionMode.Compress, true))
                gzip.Write(bytes, 0, bytes.Length);
            gzipped.Position = 0;
            var plain = new MemoryStream(bytes);

            // With leaveOpen true the stream stays usable after reading; with false it is
            // disposed, which CanRead shows.
            Assert.Equal(text, Files.ReadAllText(gzipped, true));
            Assert.True(gzipped.CanRead);
            Assert.Equal(text, Files.ReadAllText(plain, false));
            Assert.False(plain.CanRead);
        }

        [Fact]
        public void PointSetRaisesOnlyThisAndSettersOnlyRealChanges()
        {
            var point = new AnotationPoint(1, 2);
            var names = new List<string>();
            point.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            // Setting X to its current value raises nothing and changing Y raises "Y". Set then
            // raises only "this", not X or Y.
            point.X = 1;
            point.Y = 3;
            point.Set(5, 6);

            Assert.Equal(new[] { "Y", "this" }, names);
            Assert.Equal(new AnotationPoint(5, 6), point);
        }
    }
}
