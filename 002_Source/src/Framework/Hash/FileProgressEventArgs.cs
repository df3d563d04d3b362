/*
 * Immutable event data for one file's hashing progress: its status, the file, its total size, the
 * bytes hashed so far and a speed value, all fixed when the object is constructed.
 */
using System;
using System.IO;

namespace BrileRex.Hash
{
    public class FileProgressEventArgs : EventArgs
    {
        private ProgressStatus _status;
        private FileInfo _file;
        private long _size;
        private long _hashedBytes;
        private double _hashSpeed;

        public ProgressStatus Status { get { return _status; } }
        public FileInfo File { get { return _file; } }
        public long Size { get { return _size; } }
        public long HashedBytes { get { return _hashedBytes; } }
        public double HashSpeed { get { return _hashSpeed; } }

        public FileProgressEventArgs(ProgressStatus status, FileInfo file, long size, long hashedBytes, double hashSpeed)
        {
            _status = status;
            _file = file;
            _size = size;
            _hashedBytes = hashedBytes;
            _hashSpeed = hashSpeed;
        }
    }
}
