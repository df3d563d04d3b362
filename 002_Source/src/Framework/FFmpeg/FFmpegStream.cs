/*
 * Holds one stream line parsed from FFmpeg output: its number, type, codec and the remaining info
 * text.
 */
using System;

namespace BrileRex.FFmpeg
{
    public class FFmpegStream
    {
        private string _StreamNo = "";
        public string StreamNo { get { return _StreamNo; } }

        private string _Type = "";
        public string Type { get { return _Type; } }

        private string _Codec = "";
        public string Codec { get { return _Codec; } }

        private string _Info = "";
        public string Info { get { return _Info; } }

        /// <summary>
        /// Internal, so only code in the same assembly can create a stream.
        /// </summary>
        internal FFmpegStream(string StreamNo, string Type, string Codec, string Info)
        {
            _StreamNo = StreamNo;
            _Type = Type;
            _Codec = Codec;
            _Info = Info;
        }

        public override string ToString()
        {
            // For example, "#0.0, Video stream using h264 (yuv420p, 640x480)".
            return "#" + _StreamNo + ", " + _Type + " stream using " + _Codec + " (" + _Info + ")";
        }
    }
}
