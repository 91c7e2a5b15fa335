/*
 * Tests the ZebraDocument writer and the Template compiler through the bytes they produce. The
 * first test builds a whole label and compares it with the exact ZPL text. The others write
 * template source to a temporary file, compile it with Begin, and check what Render returns, or
 * check that compilation fails.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using Dornebex.Noah.Lib.RawPrinter;
using Xunit;

namespace Dornebex.Noah.Lib.Tests
{
    public class RawPrinterTests
    {
        [Fact]
        public void ZebraDocumentWritesWholeLabel()
        {
            var document = new ZebraDocument();
            // The setup text mixes spaces, line breaks and letter case, yet the output must start
            // with exactly the four bytes it spells, so whitespace is skipped when the hex is
            // read.
            document.WriteSetup("1b 41\r\n\t0D0a");
            document.StartPage();
            document.WriteBarcode128("ABC", 0, 10, 150, 50, 3);
            document.WriteQRCode("https://ex.com/a", 0, 0, 100, 100);
            document.WriteLabel("Left", 10, 20, height: 40, fontName: "0", fontHeight: 20);
            // The expected lines pin the placement. For Right, the origin 210 is x plus width,
            // with justification 1, and the 10 appears as the third ^CF value. Centre wraps in a
            // ^FB block 200 wide with two lines.
            document.WriteLabel("Right", 10, 20, 200, 40, "0", 20, 10, alignment: 1);
            document.WriteLabel("Centre", 10, 20, 200, 40, "0", 20, 40, alignment: 2, maxLines: 2);
            document.WriteBox(0, 0, 300, 200, 2);
            document.WriteComment("end");
            document.EndPage();

            // No data source is passed, so the label holds only what was written above.
            var output = document.Render(null);

            Assert.Equal(new byte[] { 0x1B, 0x41, 0x0D, 0x0A }, output.Take(4));
            // After the setup bytes, every line ends in \n alone. The page opens with ^XA and
            // closes with ^XZ, and the comment becomes ^FX after a blank line.
            Assert.Equal(
                "^XA\n" +
                "^FO11,10\n^BY2,2,50^BCN,50,Y,N,Y^FDABC^FS\n" +
                "^FO0,0\n^BQN,2,4,M,7^FDMA,https://ex.com/a^FS\n" +
                "^CF0,20\n^FO10,30,0\n^FDLeft^FS\n" +
                "^CF0,20,10\n^FO210,30,1\n^FDRight^FS\n" +
                "^CF0,16,33\n^FO10,30,0\n^FB200,2,0,C,0\n^FDCentre^FS\n" +
                "^FO0,0\n^GB300,200,2,B,0^FS\n" +
                "\n^FX end\n" +
                "^XZ\n",
                Encoding.ASCII.GetString(output, 4, output.Length - 4));
        }

        private static string WriteTemplate(string code)
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".template");
            File.WriteAllText(path, code);
            return path;
        }

        [Fact]
        public void TemplateWithWarningCompilesAndRendersData()
        {
            // The unused local makes the compiler emit a warning, and a warning must not stop
            // Begin from succeeding.
            var path = WriteTemplate(@"
using Dornebex.Noah.Lib.RawPrinter;
public class NameLabel : ZebraDocument
{
    public override byte[] Render(object dataSource)
    {
        int unused = 1;
        WriteLabel(((Data)dataSource)[""name""], 0, 0);
        return base.Render(dataSource);
    }
}");
            var template = new Template(path);

            Assert.True(template.Begin(out var errors));
            // Begin reports warnings through errors even when it succeeds.
            Assert.Contains(errors.Cast<CompilerError>(), e => e.IsWarning);
            var output = template.Render(new Data { ["name"] = "Widget" });
            // The template never starts or ends a page, so the output holds the single field
            // without ^XA or ^XZ.
            Assert.Equal("^FO0,0,0\n^FDWidget^FS\n", Encoding.ASCII.GetString(output));
        }

        [Fact]
        public void TemplateBeginFailsOnSyntaxErrorOrMissingFile()
        {
            var template = new Template(WriteTemplate("public class Broken : Dornebex.Noah.Lib.RawPrinter.ZebraDocument {"));

            Assert.False(template.Begin(out var errors));
            Assert.Contains(errors.Cast<CompilerError>(), e => !e.IsWarning && e.Line == 1);
            // After a failed Begin, Render returns null instead of bytes.
            Assert.Null(template.Render(new Data()));
            // A path with no file also makes Begin return false instead of throwing.
            Assert.False(new Template(Path.Combine(Path.GetTempPath(), "missing.template")).Begin(out _));
        }
    }
}
