/*
 * Collects text as bytes in an in-memory buffer, encoding each piece with the current Encoding
 * (ASCII unless changed) and appending NewLine on line writes. Render hands back everything
 * written so far. Subclasses can also write raw bytes straight into the protected Buffer.
 */
using System.IO;
using System.Text;

namespace Dornebex.Noah.Lib.RawPrinter
{
    public class Document
    {
        public Encoding Encoding { get; set; } = Encoding.ASCII;

        public string NewLine { get; set; } = "\n";
    
        protected MemoryStream Buffer { get; set; } = new MemoryStream();

        public virtual void Write(string text, params object[] args)
        {
            // Null or empty text writes nothing, even when format arguments are supplied.
            if (string.IsNullOrEmpty(text)) return;
            if ((args != null) && (args.Length != 0))
            {
                try
                {
                    // If the text is not a valid format string, the FormatException is swallowed
                    // and the text is written unformatted, placeholders included.
                    text = string.Format(text, args);
                } catch(System.FormatException ) { }
            }

            var bytes = Encoding.GetBytes(text);
            Buffer.Write(bytes, 0, bytes.Length);
        }
        
        public virtual void WriteLine(string text, params object[] args)
        {
            Write(text, args);
            Write(NewLine);
        }

        public virtual void WriteLine()
        {
            Write(NewLine);
        }

        public virtual byte[] Render(object dataSource)
        {
            // The data source is ignored here, and the buffer is never cleared, so repeated calls
            // return all output accumulated so far.
            return Buffer.ToArray();
        }
    }
}
