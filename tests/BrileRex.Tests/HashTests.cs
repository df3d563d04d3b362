using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrileRex.Hash;
using Xunit;

namespace BrileRex.Tests
{
    public class HashTests
    {
        const long CheckValue = 0xCBF43926; // CRC32 of "123456789"

        [Fact]
        public void EveryFormGivesTheStandardCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, data);
            CRC32 crc = new CRC32();

            Assert.Equal(CheckValue, crc.FileToCRC32(file));
            Assert.Equal(CheckValue, crc.FileToCRC32Ex(file));
            Assert.Equal(CheckValue, crc.StreamToCRC32(new MemoryStream(data)));
            Assert.Equal(CheckValue, crc.StreamToCRC32Ex(new MemoryStream(data)));
            Assert.Equal(CheckValue, crc.ByteArrayToCRC32(data));
            Assert.Equal(CheckValue, crc.ByteArrayToCRC32Ex(data));
            Assert.Equal(CheckValue, crc.StringToCRC32("123456789"));
            Assert.Equal(CheckValue, crc.StringToCRC32Ex("123456789"));
            File.Delete(file);
        }

        [Fact]
        public void HashProgressReachesTheFullLength()
        {
            CRC32 crc = new CRC32();
            crc.ReportSize = 1000;
            List<HashProgressEventArgs> reports = new List<HashProgressEventArgs>();
            crc.HashProgress += delegate(object sender, HashProgressEventArgs e) { reports.Add(e); };

            crc.StreamToCRC32(new MemoryStream(new byte[2500]));

            Assert.Equal(new long[] { 0, 1000, 2000, 2500 }, reports.ConvertAll(r => r.HashedBytes).ToArray());
            Assert.Equal(100.0, reports[3].PercentCompleted);
            Assert.All(reports, r => Assert.Equal(2500, r.FileSize));
        }

        [Fact]
        public void MissingFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new CRC32().FileToCRC32(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
        }

        [Fact]
        public void SfvReadingSkipsCommentsAndKeepsTheFirstOfDuplicates()
        {
            string folder = NewFolder();
            string sfv = Path.Combine(folder, "list.sfv");
            File.WriteAllText(sfv, "; made by hand\r\nmy file.bin 0000ABCD\r\nother.bin 12345678\r\nmy file.bin FFFFFFFF\r\nxy\r\n");

            SFVFile file = new SFVFile(sfv);

            Assert.Equal(2, file.FileCount);
            Assert.Equal("0000ABCD", file.Files["my file.bin"]);
            Assert.Equal("12345678", file.Files["other.bin"]);
        }

        [Fact]
        public void CheckFilesReportsGoodBadAndMissingFiles()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "good file.bin"), "123456789");
            File.WriteAllText(Path.Combine(folder, "bad.bin"), "12345678");
            File.WriteAllText(Path.Combine(folder, "odd.bin"), "12345678");
            string sfv = Path.Combine(folder, "check.sfv");
            // odd.bin's checksum is no number: it fails, and the files after it are still checked
            File.WriteAllText(sfv, "good file.bin CBF43926\nodd.bin 9Z\nbad.bin CBF43926\nmissing.bin CBF43926\n");
            SFVFile file = new SFVFile(sfv);
            List<string> events = new List<string>();
            file.SFVProgress += delegate(object sender, SFVProgressEventArgs e) { events.Add(e.FileNo + "/" + e.FileCount + " " + e.File.Name); };
            file.FileProgress += delegate(object sender, FileProgressEventArgs e)
            {
                if (e.Status != ProgressStatus.Working)
                    events.Add(e.Status + " " + e.File.FullName);
            };

            Assert.False(file.CheckFiles());

            Assert.Equal(new[] {
                "1/4 good file.bin", ProgressStatus.Completed + " " + Path.Combine(folder, "good file.bin"),
                "2/4 odd.bin", ProgressStatus.Failed + " " + Path.Combine(folder, "odd.bin"),
                "3/4 bad.bin", ProgressStatus.Failed + " " + Path.Combine(folder, "bad.bin"),
                "4/4 missing.bin", ProgressStatus.NotFound + " " + Path.Combine(folder, "missing.bin") }, events.ToArray());
            Assert.Equal(2, file.FailedFiles);
        }

        [Fact]
        public void CheckFilesPassesWhenEveryFileMatches()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.bin"), "123456789");
            File.WriteAllText(Path.Combine(folder, "ok.sfv"), "a.bin cbf43926\n");
            SFVFile file = new SFVFile(Path.Combine(folder, "ok.sfv"));

            Assert.True(file.CheckFiles());
            Assert.Equal(0, file.FailedFiles);
        }

        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "brx-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
