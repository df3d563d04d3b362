// Stand-in web server (stubs/StandIns): GET serves files from its web folder (404 when absent); a
// multipart/form-data POST saves each file part into its uploads folder and answers with a line a part:
// "field<TAB>NAME<TAB>VALUE" or "file<TAB>NAME<TAB>FILENAME<TAB>CONTENT-TYPE<TAB>BYTES".
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIns
{
    class WebServer : HttpStandIn
    {
        // one char a byte, so that places in the text are places in the body
        private static Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        private string _webFolder;
        private string _uploadFolder;

        public WebServer(string webFolder, string uploadFolder)
        {
            this._webFolder = webFolder;
            this._uploadFolder = uploadFolder;
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                Upload(context);
                return;
            }
            string file = Path.Combine(this._webFolder, context.Request.Url.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
                Send(context, 200, File.ReadAllBytes(file));
            else
                Send(context, 404, "Not found");
        }

        private void Upload(HttpListenerContext context)
        {
            string contentType = context.Request.ContentType;
            string boundary = "\r\n--" + contentType.Substring(contentType.IndexOf("boundary=") + 9);
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            string text = Latin1.GetString(body.ToArray());
            StringBuilder answer = new StringBuilder();
            int start = text.IndexOf(boundary);
            while (start >= 0 && string.CompareOrdinal(text, start + boundary.Length, "--", 0, 2) != 0)
            {
                int headerEnd = text.IndexOf("\r\n\r\n", start);
                int end = text.IndexOf(boundary, headerEnd);
                string headers = Utf8(text.Substring(start, headerEnd - start));
                string content = text.Substring(headerEnd + 4, end - headerEnd - 4);
                Match part = Regex.Match(headers, "name=\"(?<Name>[^\"]*)\"(; filename=\"(?<File>[^\"]*)\")?");
                if (part.Groups["File"].Success)
                {
                    string fileName = Path.GetFileName(part.Groups["File"].Value);
                    File.WriteAllBytes(Path.Combine(this._uploadFolder, fileName), Latin1.GetBytes(content));
                    answer.AppendLine("file\t" + part.Groups["Name"].Value + "\t" + fileName + "\t" +
                        Regex.Match(headers, "Content-Type: (?<Type>.*)").Groups["Type"].Value + "\t" + content.Length);
                }
                else
                {
                    answer.AppendLine("field\t" + part.Groups["Name"].Value + "\t" + Utf8(content));
                }
                start = end;
            }
            Send(context, 200, answer.ToString());
        }

        private static string Utf8(string latin1)
        {
            return Encoding.UTF8.GetString(Latin1.GetBytes(latin1));
        }
    }
}
