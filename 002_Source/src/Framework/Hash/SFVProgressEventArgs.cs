/*
 * Event data naming the current file and its position, FileNo, among FileCount files being
 * processed for an SFV list.
 */
using System;
using System.IO;

namespace BrileRex.Hash
{
    public class SFVProgressEventArgs : EventArgs
    {
        private FileInfo _file;
        private int _fileCount;
        private int _fileNo;

        public FileInfo File { get { return _file; } }
        public int FileCount { get { return _fileCount; } }
        public int FileNo { get { return _fileNo; } }

        /// <summary>
        /// The constructor takes fileNo before fileCount, which is the reverse of the field order.
        /// </summary>
        public SFVProgressEventArgs(FileInfo file, int fileNo, int fileCount)
        {
            _file = file;
            _fileCount = fileCount;
            _fileNo = fileNo;
        }
    }
}
