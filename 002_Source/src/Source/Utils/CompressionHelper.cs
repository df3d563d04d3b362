/*
 * Decompresses a whole bzip2 byte array in memory with SharpZipLib and returns the uncompressed
 * bytes.
 */
using ICSharpCode.SharpZipLib.BZip2;
using System.IO;
namespace BrileRex.Utils
{
    public static class CompressionHelper
    {
        /// <summary>
        /// Decompresses a bz2 compressed data
        /// </summary>
        /// <param name="data">Data to decompress</param>
        /// <returns>Uncompressed bytes</returns>
        public static byte[] DecompressBZ2(byte[] data)
        {
            MemoryStream compressedStream = new MemoryStream(data);
            BZip2InputStream origStream = new BZip2InputStream(compressedStream);
            MemoryStream resultStream = new MemoryStream();
            byte[] buffer = new byte[4096];
            int read;
            // Reads in 4096-byte chunks until Read returns 0; e.g. 10000 bytes arrive as 4096,
            // 4096 and 1808.
            while ((read = origStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                resultStream.Write(buffer, 0, read);
            }
            byte[] result = resultStream.ToArray();
            origStream.Close();
            compressedStream.Close();
            return result;
        }
    }
}
