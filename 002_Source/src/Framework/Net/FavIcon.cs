/*
 * Downloads favicon.ico from the root of a site and turns it into a bitmap. If the download throws
 * a WebException, or the bytes cannot be read as an icon, it returns a blank 1x1 bitmap instead.
 */
using System;
using System.Drawing;
using System.Net;

namespace BrileRex.Net
{
    public class FavIcon
    {
        public FavIcon()
        {
        }

        public Image FetchIconAsImage(Uri Site)
        {
            return FetchIcon(Site);
        }

        public Bitmap FetchIcon(Uri Site)
        {
            // Keeps only the scheme, host and port, so any path or query in Site is dropped before
            // "/favicon.ico" is appended.
            string RootDomain = Site.GetLeftPart(UriPartial.Authority);
            Uri url = new Uri(RootDomain + "/" + "favicon.ico");
            WebClient client = new WebClient();
            byte[] buffer;
            try
            {
                buffer = client.DownloadData(url);
            }
            catch (WebException)
            {
                return new Bitmap(1, 1);
            }
            System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer);
            Icon icon;
            try
            {
                icon = new Icon(ms);
            }
            catch (ArgumentException)
            {
                return new Bitmap(1, 1);
            }
            return icon.ToBitmap();
        }
    }
}
