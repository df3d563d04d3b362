using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BrileRex.Net;
using BrileRex.Utils;
using Xunit;

namespace BrileRex.Tests
{
    /// <summary>
    /// Against the stand-ins that stubs/run-with-stand-ins.sh starts.
    /// </summary>
    // one collection: UtilsTests writes the registry key that uploads read
    [Collection("Registry")]
    public class WebTests
    {
        static readonly string StandIns = Environment.GetEnvironmentVariable("STANDINS");
        const string WebSite = "http://127.0.0.1:8080/";
        static readonly Random Random = new Random();

        static DynDnsClient NewDynDnsClient(string password, string host)
        {
            string[] account = Environment.GetEnvironmentVariable("DYNDNS_ACCOUNT").Split(':');
            DynDnsClient client = new DynDnsClient();
            client.ServiceUrl = "http://127.0.0.1:8245/nic/update";
            client.Username = account[0];
            client.Password = password ?? account[1];
            client.Hostname = host ?? account[2];
            client.NewIP = new IPAddress(new byte[] { 127, 1, (byte)Random.Next(256), (byte)Random.Next(1, 255) });
            return client;
        }

        [Fact]
        public void DynDnsCommitUpdatesTheHost()
        {
            DynDnsClient client = NewDynDnsClient(null, null);
            // a commit that reached no server leaves the address to be sent again
            client.ServiceUrl = "http://127.0.0.1:8246/nic/update";
            Assert.Throws<WebException>(() => client.Commit(false));
            client.ServiceUrl = "http://127.0.0.1:8245/nic/update";

            Assert.Equal(DynDnsStatusCode.Good, client.Commit(false));

            Assert.Equal(client.NewIP, client.LastUpdatedIP);
            Assert.Equal(DynDnsStatusCode.NoChg, client.Commit(true));
            Assert.Throws<DynDnsSameIPException>(() => client.Commit(false));
        }

        [Fact]
        public void DynDnsLocksOnBadAuthAndUnknownHost()
        {
            DynDnsClient client = NewDynDnsClient("wrong", null);
            Assert.Equal(DynDnsStatusCode.BadAuth, client.Commit(false));
            Assert.True(client.Locked);
            Assert.Throws<DynDnsLockedException>(() => client.Commit(true));
            client.Unlock();
            Assert.False(client.Locked);

            client = NewDynDnsClient(null, "other.beaver.example");
            Assert.Equal(DynDnsStatusCode.NoHost, client.Commit(false));
            Assert.True(client.Locked);

            // the account's host is a dyndns host, not a statdns one
            client = NewDynDnsClient(null, null);
            client.System = DynDnsSystem.StatDns;
            Assert.Equal(DynDnsStatusCode.NoHost, client.Commit(false));
            Assert.True(client.Locked);

            client = NewDynDnsClient(null, null);
            client.ServiceUrl = "";
            Assert.Throws<ArgumentNullException>(() => client.Commit(false));
        }

        [Fact]
        public void FavIconIsTheSitesIconElseOnePixel()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "favicon.ico"), Path.Combine(StandIns, "web", "favicon.ico"), true);

            Bitmap icon = new FavIcon().FetchIcon(new Uri(WebSite + "some/page.html?season=winter"));

            Assert.Equal(new Size(16, 16), icon.Size);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), icon.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), icon.GetPixel(8, 8));
            // a page where the icon should be is no icon
            File.WriteAllText(Path.Combine(StandIns, "web", "favicon.ico"), "<html><body>Not here</body></html>");
            Assert.Equal(new Size(1, 1), new FavIcon().FetchIcon(new Uri(WebSite)).Size);
            Assert.Equal(new Size(1, 1), new FavIcon().FetchIconAsImage(new Uri("http://www.youtube.com/watch?v=none")).Size);
        }

        [Fact]
        public void YouTubeDownloaderSavesTheVideoUnderItsTitle()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 11);
            byte[] mp4 = new byte[300000];
            byte[] flv = new byte[200000];
            Random.NextBytes(mp4);
            Random.NextBytes(flv);
            File.WriteAllBytes(Path.Combine(StandIns, "videos", id + ".mp4"), mp4);
            File.WriteAllBytes(Path.Combine(StandIns, "videos", id + ".flv"), flv);
            File.WriteAllText(Path.Combine(StandIns, "videos", id + ".txt"), "Beavers / dams " + id);
            string folder = HashTests.NewFolder();

            foreach (bool highQuality in new bool[] { true, false })
            {
                YouTubeDownloader downloader = new YouTubeDownloader();
                downloader.YouTubeUri = "http://www.youtube.com/watch?v=" + id;
                downloader.SaveFolder = folder;
                downloader.GetHighQuality = highQuality;
                int progress = 0;
                ManualResetEvent completed = new ManualResetEvent(false);
                downloader.DownloadProgress += delegate { progress++; };
                downloader.DownloadCompleted += delegate { completed.Set(); };

                downloader.GetVideo();

                Assert.True(completed.WaitOne(30000));
                Assert.True(progress > 0);
                Assert.Equal("Beavers / dams " + id, downloader.Title);
                Assert.Equal(Path.Combine(folder, "Beavers _ dams " + id + (highQuality ? ".mp4" : ".flv")), downloader.OutputFilename);
                Assert.Equal(highQuality ? mp4 : flv, File.ReadAllBytes(downloader.OutputFilename));
            }
        }

        [Fact]
        public void YouTubeDownloaderRefusesBadAddressesAndPages()
        {
            YouTubeDownloader downloader = new YouTubeDownloader();
            Assert.Throws<FormatException>(() => downloader.YouTubeUri = "www.youtube.com/watch?v=x");

            File.WriteAllText(Path.Combine(StandIns, "web", "noplayer.html"), "<html><meta name=\"title\" content=\"No player\"></html>");
            downloader.YouTubeUri = WebSite + "noplayer.html";
            Assert.Throws<WebException>(() => downloader.GetVideo());

            // no .mp4 of this video: the failed download comes with the completed event
            string id = Guid.NewGuid().ToString("N").Substring(0, 11);
            File.WriteAllBytes(Path.Combine(StandIns, "videos", id + ".flv"), new byte[100]);
            downloader.YouTubeUri = "http://www.youtube.com/watch?v=" + id;
            downloader.SaveFolder = HashTests.NewFolder();
            Exception error = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            downloader.DownloadCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs e) { error = e.Error; completed.Set(); };
            downloader.GetVideo();
            Assert.True(completed.WaitOne(30000));
            Assert.StartsWith("Failed to get high quality version", Assert.IsType<WebException>(error).Message);
        }

        [Fact]
        public void UploadDataPostsFieldsAndFiles()
        {
            string folder = HashTests.NewFolder();
            string text = Path.Combine(folder, "notes " + Guid.NewGuid().ToString("N") + ".txt");
            string data = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllText(text, "Beavers build dams.\r\n");
            byte[] bytes = new byte[5000];
            Random.NextBytes(bytes);
            File.WriteAllBytes(data, bytes);
            Dictionary<string, string> files = new Dictionary<string, string>();
            files.Add("notes", text);
            files.Add("data", data);
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("name", "Bäver");
            fields.Add("dams", "3");

            string answer = Encoding.UTF8.GetString(new WebClientEx().UploadData(WebSite + "upload", files, fields));

            Assert.Equal("field\tname\tBäver\nfield\tdams\t3\n" +
                "file\tnotes\t" + Path.GetFileName(text) + "\t" + MimeHelper.GetMimeTypeForExtension(".txt") + "\t21\n" +
                "file\tdata\t" + Path.GetFileName(data) + "\t" + MimeHelper.GetMimeTypeForExtension(".bin") + "\t5000\n", answer.Replace("\r\n", "\n"));
            Assert.Equal(File.ReadAllBytes(text), File.ReadAllBytes(Path.Combine(StandIns, "uploads", Path.GetFileName(text))));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(StandIns, "uploads", Path.GetFileName(data))));
        }
    }
}
