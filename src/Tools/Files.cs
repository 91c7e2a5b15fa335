using System.IO;
using System.IO.Compression;
using System.Text;

namespace Dornebex.Noah.Lib.Tools
{
    public static class Files
    {
        /// <summary>
        /// Reads the whole stream as UTF-8 text. A stream that starts with the gzip header (1F 8B)
        /// is decompressed first. The stream is closed unless leaveOpen.
        /// </summary>
        public static string ReadAllText(Stream stream, bool leaveOpen)
        {
            var data = new MemoryStream();
            try
            {
                stream.CopyTo(data);
            }
            finally
            {
                if (!leaveOpen)
                {
                    stream.Dispose();
                }
            }
            data.Position = 0;
            Stream source = data;
            if (data.Length >= 2 && data.GetBuffer()[0] == 0x1F && data.GetBuffer()[1] == 0x8B)
            {
                source = new GZipStream(data, CompressionMode.Decompress);
            }
            using (var reader = new StreamReader(source, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
