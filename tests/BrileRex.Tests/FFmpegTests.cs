using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BrileRex.FFmpeg;
using Xunit;

namespace BrileRex.Tests
{
    public class FFmpegTests
    {
        [Fact]
        public void ConvertVideoFileConvertsAndReportsThroughTheParser()
        {
            string folder = HashTests.NewFolder();
            string input = Path.Combine(folder, "clip.avi");
            string output = Path.Combine(folder, "clip.mp4");
            Exec("/usr/bin/ffmpeg", "-v error -f lavfi -i testsrc=duration=2:size=160x120:rate=25 -f lavfi -i sine=duration=2 -c:v mpeg4 -c:a mp2 -shortest " + input);
            FFmpegWrapper wrapper = new FFmpegWrapper();
            wrapper.ExePath = Environment.GetEnvironmentVariable("FFMPEG_STANDIN");
            int filesWhenMetaReady = -1;
            List<FFmpegProgress> progress = new List<FFmpegProgress>();
            FFmpegSummary summary = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            wrapper.OutputParser.OnMetaReady += delegate(object sender) { filesWhenMetaReady = wrapper.OutputParser.Files.Count; };
            wrapper.OutputParser.OnProgress += delegate(object sender, FFmpegProgress p) { progress.Add(p); };
            wrapper.OutputParser.OnComplete += delegate(object sender, FFmpegSummary s) { summary = s; completed.Set(); };

            wrapper.ConvertVideoFile(input, output, AudioCodec.mp2, VideoCodec.mpeg4);

            Assert.True(completed.WaitOne(60000), "no summary");
            FFmpegOutputParser parser = wrapper.OutputParser;
            Assert.Equal(2, filesWhenMetaReady);
            Assert.NotEmpty(progress);
            Assert.All(progress, p => Assert.Matches(@"^\d+$", p.Frame));
            Assert.Matches(@"^\d+kB$", progress[progress.Count - 1].Size);
            Assert.Equal(2.0, double.Parse(progress[progress.Count - 1].Time, System.Globalization.CultureInfo.InvariantCulture), 1);
            Assert.Matches(@"^\d+kB$", summary.VideoSize);
            Assert.Matches(@"^\d+kB$", summary.AudioSize);
            Assert.NotEqual("Unknown", parser.FFmpegVersion);
            Assert.NotEqual("Unknown", parser.FFmpegConfiguration);
            Assert.NotEqual("Unknown", parser.FFmpegBuildDate);
            Assert.NotEqual("Unknown", parser.FFmpegCompiler);
            Assert.Contains(parser.FFmpegExtensions, e => e.Name == "libavcodec");
            Assert.Equal("Input #0, avi from " + input, parser.Files[0].ToString());
            Assert.StartsWith("00:00:02", parser.Files[0].Duration);
            Assert.Equal(new[] { "Video", "Audio" }, parser.Files[0].Streams.ConvertAll(s => s.Type).ToArray());
            Assert.Equal("Output #0, mp4 from " + output, parser.Files[1].ToString());
            string streams = Exec("ffprobe", "-v error -show_entries stream=codec_name,codec_type -of csv=p=0 " + output);
            Assert.StartsWith("mpeg4,video\n", streams);
            Assert.EndsWith(",audio\n", streams);
        }

        const string Transcript = @"FFmpeg version SVN-r14473, Copyright (c) 2000-2008 Fabrice Bellard, et al.
  configuration: --enable-gpl --enable-libmp3lame
  libavutil version: 49.7.0
  libavcodec version: 51.61.0
  built on Jul 28 2008 09:59:05, gcc: 4.2.3
Input #0, avi, from 'in put.avi':
  Duration: 00:00:10.00, start: 0.000000, bitrate: 1000 kb/s
    Stream #0.0: Video: mpeg4, yuv420p, 320x240, 25.00 tb(r)
    Stream #0.1: Audio: mp3, 44100 Hz, stereo, 128 kb/s
Output #0, flv, to 'out.flv':
    Stream #0.0: Video: flv, yuv420p, 320x240, q=2-31, 200 kb/s, 25.00 tb(c)
Stream mapping:
  Stream #0.0 -> #0.0
Press [q] to stop encoding
frame=   93 fps= 92 q=3.1 size=     192kB time=3.72 bitrate= 422.7kbits/s
video:480kB audio:40kB global headers:0kB muxing overhead 0.414827%
";

        [Fact]
        public void ParserReadsEachKindOfLine()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Transcript);
            ProcessStartInfo psi = new ProcessStartInfo("sh", "-c 'cat \"" + file + "\" >&2'");
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            FFmpegOutputParser parser = new FFmpegOutputParser();
            List<string> events = new List<string>();
            ManualResetEvent completed = new ManualResetEvent(false);
            parser.OnMetaReady += delegate(object sender) { events.Add("meta " + parser.Files.Count); };
            parser.OnProgress += delegate(object sender, FFmpegProgress p) { events.Add(string.Join(" ", p.Frame, p.Fps, p.Q, p.Size, p.Time, p.Bitrate)); };
            parser.OnComplete += delegate(object sender, FFmpegSummary s) { events.Add(string.Join(" ", s.VideoSize, s.AudioSize, s.HeaderSize, s.MuxingOverhead)); completed.Set(); };

            parser.Start(Process.Start(psi));

            Assert.True(completed.WaitOne(10000));
            Assert.Equal(new[] { "meta 2", "93 92 3.1 192kB 3.72 422.7kbits/s", "480kB 40kB 0kB 0.414827%" }, events.ToArray());
            Assert.Equal("SVN-r14473", parser.FFmpegVersion);
            Assert.Equal("--enable-gpl --enable-libmp3lame", parser.FFmpegConfiguration);
            Assert.Equal("Jul 28 2008 09:59:05", parser.FFmpegBuildDate);
            Assert.Equal("gcc: 4.2.3", parser.FFmpegCompiler);
            Assert.Equal(new[] { "libavutil 49.7.0", "libavcodec 51.61.0" }, parser.FFmpegExtensions.ConvertAll(e => e.ToString()).ToArray());
            Assert.Equal("Input #0, avi from in put.avi", parser.Files[0].ToString());
            Assert.Equal("00:00:10.00", parser.Files[0].Duration);
            Assert.Equal("0.000000", parser.Files[0].StartPosition);
            Assert.Equal(new[] { "#0.0, Video stream using mpeg4 (yuv420p, 320x240, 25.00 tb(r))", "#0.1, Audio stream using mp3 (44100 Hz, stereo, 128 kb/s)" },
                parser.Files[0].Streams.ConvertAll(s => s.ToString()).ToArray());
            Assert.Equal("Output #0, flv from out.flv", parser.Files[1].ToString());
            Assert.Equal("flv", parser.Files[1].Streams[0].Codec);
            Assert.Single(parser.Progress);
        }

        [Fact]
        public void StartRefusesAProcessItCannotRead()
        {
            FFmpegOutputParser parser = new FFmpegOutputParser();
            Assert.Throws<ArgumentNullException>(() => parser.Start(null));
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo("sh");
            Assert.Throws<ArgumentException>(() => parser.Start(process));
        }

        static string Exec(string program, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            Process process = Process.Start(psi);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
