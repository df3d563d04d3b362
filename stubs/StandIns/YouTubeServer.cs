// Stand-in for the old YouTube site (stubs/StandIns), reached as www.youtube.com through stubs/hosts.
// For each video in its folder (ID.mp4 and/or ID.flv, title in ID.txt): /watch?v=ID is a page with the title
// and the player line (video id and a token this stand-in makes for it); /get_video.php?video_id=ID&t=TOKEN
// sends ID.mp4 with &fmt=18, else ID.flv. A wrong id or token gets 404.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace StandIns
{
    class YouTubeServer : HttpStandIn
    {
        private string _videoFolder;
        private string _secret = Guid.NewGuid().ToString("N");

        public YouTubeServer(string videoFolder)
        {
            this._videoFolder = videoFolder;
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string id = context.Request.QueryString[path == "/watch" ? "v" : "video_id"] ?? "";
            string video = Path.Combine(this._videoFolder, Path.GetFileName(id));
            if (id == "" || !(File.Exists(video + ".mp4") || File.Exists(video + ".flv")))
            {
                Send(context, 404, "No such video");
            }
            else if (path == "/watch")
            {
                string title = File.Exists(video + ".txt") ? File.ReadAllText(video + ".txt").Trim() : id;
                Send(context, 200, "<html><head><title>YouTube - " + title + "</title>\n" +
                    "<meta name=\"title\" content=\"" + title + "\">\n</head><body><script>\n" +
                    "var fullscreenUrl = '/watch_fullscreen?fs=1&video_id=" + id + "&t=" + Token(id) + "&hl=en';\n" +
                    "</script></body></html>\n");
            }
            else if (path == "/get_video.php" && context.Request.QueryString["t"] == Token(id))
            {
                string file = video + (context.Request.QueryString["fmt"] == "18" ? ".mp4" : ".flv");
                if (File.Exists(file))
                    Send(context, 200, File.ReadAllBytes(file));
                else
                    Send(context, 404, "No such format");
            }
            else
            {
                Send(context, 404, "Not found");
            }
        }

        private string Token(string id)
        {
            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(this._secret + id));
            return BitConverter.ToString(hash, 0, 8).Replace("-", "");
        }
    }
}
