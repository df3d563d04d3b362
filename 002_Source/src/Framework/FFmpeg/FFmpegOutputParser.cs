/*
 * Follows a running FFmpeg process by reading its standard error line by line on a background
 * thread and matching each line against a fixed sequence of regular expressions. Header lines fill
 * in build details and library versions. Input and Output lines open an FFmpegFile, and later
 * Stream and Duration lines attach to it. Progress lines are collected and announced, and the
 * final size summary is stored and announced. Start must be given a started process whose standard
 * error is redirected. The events fire on the worker thread, and the exposed lists grow on that
 * thread while callers may be reading them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BrileRex.FFmpeg
{
    public class FFmpegOutputParser
    {
        public delegate void MetaReadyHandler(object sender);
        public delegate void ProgressHandler(object sender, FFmpegProgress Progress);
        public delegate void CompleteHandler(object sender, FFmpegSummary Summary);

        /// <summary>
        /// Raised when a line beginning "Press [q] to stop encoding" is read, so handlers can look
        /// at the details parsed from the lines that came before it.
        /// </summary>
        public event MetaReadyHandler OnMetaReady;
        public event ProgressHandler OnProgress;
        public event CompleteHandler OnComplete;

        private Thread _WorkerThread;
        private Process _Process;
        private StreamReader _Input;

        /// <summary>
        /// Each of these stays "Unknown" unless a matching line is read.
        /// </summary>
        private string _FFmpegVersion = "Unknown";
        private string _FFmpegConfiguration = "Unknown";
        private string _FFmpegBuildDate = "Unknown";
        private string _FFmpegCompiler = "Unknown";
        private List<FFmpegExtension> _FFmpegExtensions = new List<FFmpegExtension>();

        private List<FFmpegFile> _Files = new List<FFmpegFile>();
        private List<FFmpegProgress> _Progress = new List<FFmpegProgress>();
        /// <summary>
        /// Stays null until a summary line matches.
        /// </summary>
        private FFmpegSummary _Summary = null;

        public string FFmpegVersion { get { return _FFmpegVersion; } }
        public string FFmpegConfiguration { get { return _FFmpegConfiguration; } }
        public string FFmpegBuildDate { get { return _FFmpegBuildDate; } }
        public string FFmpegCompiler { get { return _FFmpegCompiler; } }
        public List<FFmpegExtension> FFmpegExtensions { get { return _FFmpegExtensions; } }

        public List<FFmpegFile> Files { get { return _Files; } }
        public List<FFmpegProgress> Progress { get { return _Progress; } }
        public FFmpegSummary Summary { get { return _Summary; } }

        /// <summary>
        /// Captures the text after "FFmpeg version " up to the first comma; matching is
        /// case-sensitive, so a line with a lowercase "ffmpeg" does not match.
        /// </summary>
        private static Regex _rxVersion = new Regex(@"FFmpeg version (?<Version>.*?),", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxConfiguration = new Regex(@"configuration: (?<Info>.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// The lazy BuildDate group stops at the first comma after "built on", and Compiler takes
        /// the rest of the line.
        /// </summary>
        private static Regex _rxBuildDate = new Regex(@"built on (?<BuildDate>.*?), (?<Compiler>.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxExtension = new Regex(@"(?<ExtName>lib.+) version: (?<Version>.+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxInput = new Regex(@"Input #(?<InputNo>\d+), (?<InputFormat>.*?), from '(?<InputFilename>.*?)':", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxOutput = new Regex(@"Output #(?<OutputNo>\d+), (?<OutputFormat>.*?), to '(?<OutputFilename>.*?)':", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// For "Duration: 00:01:30.00, start: 0.000000, bitrate: 1024 kb/s" this gives Duration
        /// "00:01:30.00" and Start "0.000000".
        /// </summary>
        private static Regex _rxDuration = new Regex(@"Duration: (?<Duration>.+?), start: (?<Start>.+?), bitrate: (?<Bitrate>.+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxStreamInfo = new Regex(@"Stream #(?<StreamNo>.+?): (?<StreamType>.+?): (?<StreamCodec>.+?), (?<StreamInfo>.+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static Regex _rxStreamMapping = new Regex(@"Stream #(?<StreamFrom>.+?) -> #(?<StreamTo>.+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// For "frame=  120 fps= 30 q=2.0 size=   512kB time=4.80 bitrate= 873.8kbits/s" the groups
        /// are "120", "30", "2.0", "512kB", "4.80" and "873.8kbits/s"; Fps accepts digits only, so
        /// a line with a fractional fps does not match.
        /// </summary>
        private static Regex _rxProgress = new Regex(@"frame=\s*(?<Frame>\d+) fps=\s*(?<Fps>\d+) q=\s*(?<Q>[\d.]+) size=\s*(?<Size>[\d]+kB) time=\s*(?<Time>[\d.]+) bitrate=\s*(?<Bitrate>[\d.]+kbits/s)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// For "video:1024kB audio:128kB global headers:0kB muxing overhead 0.5%" the groups are
        /// "1024kB", "128kB", "0kB" and "0.5%".
        /// </summary>
        private static Regex _rxSummary = new Regex(@"video:(?<VideoSize>[\d]+kB) audio:(?<AudioSize>[\d]+kB) global headers:(?<HeaderSize>[\d]+kB) muxing overhead (?<MuxingOverhead>[\d.]+%)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Checks the arguments, takes the process's StandardError reader and starts WorkLoop on a
        /// new thread, then returns at once without waiting for any output.
        /// </summary>
        public void Start(Process MyProcess)
        {
            if (MyProcess == null)
            {
                throw new ArgumentNullException("MyProcess");
            }

            if (!MyProcess.StartInfo.RedirectStandardError)
            {
                throw new ArgumentException("The Process passed to FFmpegOutputParser needs to have StartInfo.RedirectStandardError set to true.");
            }

            _Process = MyProcess;
            _Input = _Process.StandardError;
            _WorkerThread = new Thread(new ThreadStart(WorkLoop));
            // A background thread does not keep the application alive once the last foreground
            // thread has ended.
            _WorkerThread.IsBackground = true;
            _WorkerThread.Start();
        }

        /// <summary>
        /// Reads until the stream ends. Each line is tried against the patterns in order, and the
        /// first pattern that matches handles it, with continue skipping the rest. Lines that match
        /// nothing are dropped.
        /// </summary>
        private void WorkLoop()
        {
            FFmpegFile _Current = null;

            while (!_Input.EndOfStream)
            {
                string Line = _Input.ReadLine();
                Match Result;

                // Progress is tested first, so a progress line is never tried against the later
                // patterns.
                if ((Result = _rxProgress.Match(Line)).Success)
                {
                    // Each sample also records the process's CPU time at the moment the line was
                    // read, as a TimeSpan string.
                    FFmpegProgress _Prog = new FFmpegProgress(
                        Result.Groups["Frame"].Value,
                        Result.Groups["Fps"].Value,
                        Result.Groups["Q"].Value,
                        Result.Groups["Size"].Value,
                        Result.Groups["Time"].Value,
                        Result.Groups["Bitrate"].Value,
                        _Process.TotalProcessorTime.ToString()
                        );
                    _Progress.Add(_Prog);
                    if (OnProgress != null)
                    {
                        OnProgress(this, _Prog);
                    }
                    continue;
                }
                
                // There is no continue here, so the same line still goes through the remaining
                // patterns after the event.
                if (Line.StartsWith("Press [q] to stop encoding"))
                {
                    if (OnMetaReady != null)
                    {
                        OnMetaReady(this);
                    }
                }

                if ((Result = _rxVersion.Match(Line)).Success)
                {
                    _FFmpegVersion = Result.Groups["Version"].Value;
                    continue;
                }

                if ((Result = _rxConfiguration.Match(Line)).Success)
                {
                    _FFmpegConfiguration = Result.Groups["Info"].Value;
                    continue;
                }

                if ((Result = _rxBuildDate.Match(Line)).Success)
                {
                    _FFmpegBuildDate = Result.Groups["BuildDate"].Value;
                    _FFmpegCompiler = Result.Groups["Compiler"].Value;
                    continue;
                }

                if ((Result = _rxExtension.Match(Line)).Success)
                {
                    _FFmpegExtensions.Add(new FFmpegExtension(Result.Groups["ExtName"].Value, Result.Groups["Version"].Value));
                    continue;
                }

                if ((Result = _rxInput.Match(Line)).Success)
                {
                    // _Current now points at this file, so the Stream and Duration lines that
                    // follow are added to it.
                    _Current = new FFmpegFile("Input", Result.Groups["InputNo"].Value, Result.Groups["InputFormat"].Value, Result.Groups["InputFilename"].Value);
                    _Files.Add(_Current);
                    continue;
                }

                if ((Result = _rxOutput.Match(Line)).Success)
                {
                    _Current = new FFmpegFile("Output", Result.Groups["OutputNo"].Value, Result.Groups["OutputFormat"].Value, Result.Groups["OutputFilename"].Value);
                    _Files.Add(_Current);
                    continue;
                }

                // Relies on _Current having been set by an earlier Input or Output line; stream
                // lines attach to whichever file was announced last.
                if ((Result = _rxStreamInfo.Match(Line)).Success)
                {
                    _Current.Streams.Add(new FFmpegStream(Result.Groups["StreamNo"].Value, Result.Groups["StreamType"].Value, Result.Groups["StreamCodec"].Value, Result.Groups["StreamInfo"].Value));
                    continue;
                }

                if ((Result = _rxDuration.Match(Line)).Success)
                {
                    _Current.SetDuration(Result.Groups["Duration"].Value, Result.Groups["Start"].Value);
                    continue;
                }

                // The summary does not end the loop; reading carries on until the stream ends.
                if ((Result = _rxSummary.Match(Line)).Success)
                {
                    _Summary = new FFmpegSummary(
                        Result.Groups["VideoSize"].Value,
                        Result.Groups["AudioSize"].Value,
                        Result.Groups["HeaderSize"].Value,
                        Result.Groups["MuxingOverhead"].Value
                        );

                    if (OnComplete != null)
                    {
                        OnComplete(this, _Summary);
                    }
                    continue;
                }

            }
        }
    }
}
