using System.Diagnostics;
using System.IO;
namespace BrileRex.FFmpeg
{
    /// <summary>
    /// Builds an FFmpeg command line and starts the process. Reading its output is left to
    /// OutputParser.
    /// </summary>
    public class FFmpegWrapper
    {
        #region Variables
        private string _ExePath = ".\\ffmpeg.exe";
        private FFmpegOutputParser _OutputParser = new FFmpegOutputParser();
        #endregion
        #region Properties
        /// <summary>
        /// Path to FFmpeg executable (default: .\FFmpeg.exe)
        /// </summary>
        public string ExePath { get { return _ExePath; } set { _ExePath = value; } }
        public FFmpegOutputParser OutputParser { get { return _OutputParser; } }
        #endregion
        #region Methods
        /// <summary>
        /// Converts a videofile to a specified format
        /// </summary>
        /// <param name="Inputfile">Path to videofile to convert</param>
        /// <param name="Outputfile">Path to file to save conversion in</param>
        /// <param name="AudioCodec">Which audio codec to use</param>
        /// <param name="VideoCodec">Which video codec to use</param>
        public void ConvertVideoFile(string Inputfile, string Outputfile, AudioCodec AudioCodec, VideoCodec VideoCodec)
        {
            // Both paths are made absolute and quoted so that spaces survive. Codecs are passed by
            // their ToString names, and -y overwrites an existing output file.
            string Arguments = " -i \"" + new FileInfo(Inputfile).FullName + "\" -acodec " + AudioCodec + " -vcodec " + VideoCodec + " -r 25 -y -deinterlace -sameq -aspect 16:9 \"" + new FileInfo(Outputfile).FullName + "\"";
           ProcessStartInfo PSI = new ProcessStartInfo(_ExePath, Arguments);
            PSI.CreateNoWindow = true;
            // Shell execute has to be off, or standard error cannot be redirected.
            PSI.UseShellExecute = false;            
            PSI.RedirectStandardError = true;
            Process P=Process.Start(PSI);
            // Nothing here waits for the process to exit, so any completion handling belongs to
            // the parser.
            _OutputParser.Start(P);
        }
        #endregion
    }
}
