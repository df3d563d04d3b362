using System.IO;
using System.Text;
using BrileRex.Hash;
using Xunit;

namespace BrileRex.Tests
{
    public class HashTests
    {
        [Fact]
        public void AllFormsAgreeOnTheCheckValue()
        {
            CRC32 crc = new CRC32();
            Assert.Equal(0xCBF43926, crc.StringToCRC32("123456789"));
            Assert.Equal(0xCBF43926, crc.StringToCRC32Ex("123456789"));
        }
    }
}
