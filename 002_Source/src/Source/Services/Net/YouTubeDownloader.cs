/*
 * Downloads a YouTube video into SaveFolder by scraping its watch page. GetVideo fetches the page
 * synchronously, pulls a video id, a tracking id and the title out of the HTML with two regular
 * expressions, builds a file name from the title and starts an asynchronous download of the video.
 * Progress and completion reach DownloadProgress and DownloadCompleted through WebClient's events,
 * so GetVideo returns before the file is written. Set YouTubeUri, and optionally SaveFolder and
 * GetHighQuality, before calling GetVideo; it fills Title and OutputFilename.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using BrileRex.IO;
namespace BrileRex.Net
{
    public class YouTubeDownloader
    {
        #region Static
        #region Regexes
        /// <summary>
        /// Lazy groups stop at the next '&amp;'; the greedy part before "t=" makes TrackingId come
        /// from the last "t=" on the line that is still followed by '&amp;'.
        /// </summary>
        private static Regex SourceRegex = new Regex("var fullscreenUrl = '.*&video_id=(?<VideoId>.*?)&.*t=(?<TrackingId>.*?)&", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex TitleRegex = new Regex("<meta name=\"title\" content=\"(?<Title>.*?)\">", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        #endregion
        #endregion
        #region Constructor
        public YouTubeDownloader() { }
        #endregion
        #region Variables
        #region Input
        private string _YouTubeUri = string.Empty;
        /// <summary>
        /// Defaults to the user's Personal (Documents) folder.
        /// </summary>
        private string _SaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        #endregion
        #region Output
        private string _OutputFilename = "";
        private string _Title = "";
        #endregion
        public string YouTubeUri { get { return _YouTubeUri; } set { if (Uri.IsWellFormedUriString(value, UriKind.Absolute)) { _YouTubeUri = value; } else { throw new FormatException("Invalid Uri specified, remember to also add http:// at the start"); } } }
        public string SaveFolder { get { return _SaveFolder; } set { _SaveFolder = value; } }
        #region Output
        /// <summary>
        /// Filename of saved file
        /// </summary>
        public string OutputFilename { get { return _OutputFilename; } set { _OutputFilename = value; } }
        /// <summary>
        /// Title for movie
        /// </summary>
        public string Title { get { return _Title; } set { _Title = value; } }
        #endregion
        #region Options
        private bool _GetHighQuality = true;
        /// <summary>
        /// Get high quality MP4 version of movie
        /// </summary>
        public bool GetHighQuality { get { return _GetHighQuality; } set { _GetHighQuality = value; } }
        #endregion
        #endregion
        #region Events
        #region DownloadCompleted
        /// <summary>
        /// Event thats raised when download of YouTube page is completed, or has failed (Error)
        /// </summary>
        public event System.ComponentModel.AsyncCompletedEventHandler DownloadCompleted;
        #endregion
        #region DownloadProgress
        /// <summary>
        /// Event thats raised during download of YouTube movie
        /// </summary>
        public event DownloadProgressChangedEventHandler DownloadProgress;
        #endregion
        #endregion
        #region Methods
        /// <summary>
        /// Downloads FLV movie from Youtube
        /// </summary>
        public void GetVideo()
        {
            // Get YouTube movie page
            WebClient WC = new WebClient();
            string Result = string.Empty;
            // Example: "...watch?v=abc&fmt=18" becomes "...watch?v=abc"; quality is chosen later
            // from GetHighQuality instead.
            string Uri = _YouTubeUri.Replace("&fmt=18", ""); //Remvoe HQ reference if it's there
            try
            {
                Result = WC.DownloadString(Uri);
            }
            catch (Exception e)
            {
                // Any page download failure is rethrown as a WebException with the original as
                // inner exception.
                throw new WebException("Failed to get YouTube moviepage from " + _YouTubeUri, e);
            }

            //Match VideoID,t
            Match m = SourceRegex.Match(Result);
            if (!m.Success)
            {
                throw new WebException("Failed to get VideoID and TrackingID from " + _YouTubeUri);
            }
            string VideoId = m.Groups["VideoId"].Value;
            string TrackingId = m.Groups["TrackingId"].Value;
            //Match Title
            m = TitleRegex.Match(Result);
            if (!m.Success)
            {
                throw new WebException("Failed to get Title from " + _YouTubeUri);
            }
            _Title = m.Groups["Title"].Value;


            // The title is passed through IOHelper.EscapeFileName with '_' and given .mp4 when
            // GetHighQuality is set, .flv otherwise.
            string Filename = IOHelper.EscapeFileName(_Title, '_') + ".flv";
            if (_GetHighQuality)
            {
                Filename = IOHelper.EscapeFileName(_Title, '_') + ".mp4";
            }
            string Format = "";
            if (_GetHighQuality)
            {
                Format = "&fmt=18";
            }
            // Set before the download starts, so it names the target even if the transfer later
            // fails.
            _OutputFilename = _SaveFolder + Path.DirectorySeparatorChar + Filename;

            //GOGOGO !
            try
            {
                WC.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WC_DownloadProgressChanged);
                WC.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(WC_DownloadFileCompleted);                
                // DownloadFileAsync returns at once; failures during the transfer arrive in
                // WC_DownloadFileCompleted, so the catch below sees only errors raised while
                // starting it.
                WC.DownloadFileAsync(new Uri(string.Format("http://www.youtube.com/get_video.php?video_id={0}&t={1}{2}", VideoId, TrackingId,Format)), _SaveFolder + Path.DirectorySeparatorChar + Filename,this);
            }
            catch (Exception e)
            {
                throw new WebException("Failed to get YouTube .flv-file from " + _YouTubeUri + ". Check that the Url is correct or try again later.", e);
            }
        }

        void WC_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (_GetHighQuality)
                {
                    // For a high-quality request the error is wrapped in a WebException suggesting
                    // standard quality, keeping Cancelled and UserState; standard-quality errors
                    // pass through unchanged.
                    e = new System.ComponentModel.AsyncCompletedEventArgs(new WebException("Failed to get high quality version of movie, try getting it as standard quality instead.", e.Error), e.Cancelled, e.UserState);
                }
            } 
            if (this.DownloadCompleted != null)
            {
                this.DownloadCompleted(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Forwards WebClient progress unchanged, with this downloader as sender.
        /// </summary>
        void WC_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgress != null)
            {
                this.DownloadProgress(this, e);
            }
        }
    }
}
