// Stand-in servers for the library's web and socket jobs (DynDNS, web, YouTube, IP service, Source game
// server and master server), written from what the library sends and reads. They listen on 127.0.0.1 only.
// Usage: mono StandIns.exe FOLDER USER:PASSWORD:HOST[,HOST...] GAMESERVER-DATA
// FOLDER gets web/ (files served), uploads/ (files posted) and videos/ (ID.mp4, ID.flv, ID.txt = title);
// FOLDER/ready is written once every stand-in listens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace StandIns
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = args[0];
            string[] account = args[1].Split(':');
            Dictionary<string, List<string>> data = ReadData(args[2]);
            foreach (string sub in new string[] { "web", "uploads", "videos" })
            {
                Directory.CreateDirectory(Path.Combine(folder, sub));
            }

            new DynDnsServer(account[0], account[1], account[2].Split(',')).Start("http://127.0.0.1:8245/");
            new WebServer(Path.Combine(folder, "web"), Path.Combine(folder, "uploads")).Start("http://127.0.0.1:8080/");
            new YouTubeServer(Path.Combine(folder, "videos")).Start("http://www.youtube.com:80/");
            IPService.Start(1201);
            new GameServer(data, 1248).Start(27015);
            new GameServer(data, 40).Start(27016);
            new MasterServer(data["server"], int.Parse(data["batch"][0])).Start(27011);

            File.WriteAllText(Path.Combine(folder, "ready"), "");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// key=value lines, '#' starts a comment; a key may come more than once.
        /// </summary>
        static Dictionary<string, List<string>> ReadData(string fileName)
        {
            Dictionary<string, List<string>> data = new Dictionary<string, List<string>>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals < 0)
                    continue;
                string key = line.Substring(0, equals);
                if (!data.ContainsKey(key))
                    data.Add(key, new List<string>());
                data[key].Add(line.Substring(equals + 1));
            }
            return data;
        }
    }
}
