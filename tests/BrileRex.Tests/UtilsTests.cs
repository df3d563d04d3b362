using System.IO;
using System.Text;
using BrileRex.IO;
using BrileRex.Utils;
using ICSharpCode.SharpZipLib.BZip2;
using Microsoft.Win32;
using Xunit;

namespace BrileRex.Tests
{
    // one collection: UtilsTests writes the registry key that uploads read
    [Collection("Registry")]
    public class UtilsTests
    {
        [Fact]
        public void MimeTypeComesFromTheExtensionsRegistryKey()
        {
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(".txt");
            key.SetValue("Content Type", "text/plain");
            key.Close();

            Assert.Equal("text/plain", MimeHelper.GetMimeTypeForExtension("txt"));
            Assert.Equal("text/plain", MimeHelper.GetMimeTypeForExtension(".txt"));
            Assert.Equal("application/octet-stream", MimeHelper.GetMimeTypeForExtension("no-such-extension"));
        }

        [Fact]
        public void DecompressBZ2ReturnsWhatSharpZipLibCompressed()
        {
            byte[] original = Encoding.UTF8.GetBytes(new string('b', 5000) + "eaver");
            MemoryStream compressed = new MemoryStream();
            using (BZip2OutputStream bz2 = new BZip2OutputStream(compressed))
            {
                bz2.Write(original, 0, original.Length);
            }

            Assert.Equal(original, CompressionHelper.DecompressBZ2(compressed.ToArray()));
        }

        [Fact]
        public void EscapingReplacesInvalidCharacters()
        {
            Assert.Equal("Cats _ Dogs", IOHelper.EscapeFileName("Cats / Dogs", '_'));
            Assert.Equal("a b", IOHelper.EscapeFileName("a\0b"));
            Assert.Equal("/tmp/a b", IOHelper.EscapePath("/tmp/a\0b"));
            Assert.Equal("/tmp/a_b", IOHelper.EscapePath("/tmp/a\0b", '_'));
        }
    }
}
