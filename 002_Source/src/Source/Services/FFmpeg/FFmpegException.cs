/*
 * Exception that carries only a caller-supplied message and no inner exception.
 */
using System;
namespace BrileRex.FFmpeg
{
    public class FFmpegException : Exception
    {
        public FFmpegException(string Message) : base(Message) { }
    }
}
