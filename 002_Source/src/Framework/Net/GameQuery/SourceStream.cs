/*
 * Reads a byte array in order, one field at a time. Each Read method starts at Position and moves
 * it past the bytes it consumed. Numbers are decoded with BitConverter, so they follow the
 * machine's byte order. A read that runs past the end throws from the array access or from
 * BitConverter.
 */
using System;
using System.Text;

namespace BrileRex.Net.GameQuery
{
    internal class SourceStream
    {
        public int Position { get; set; }
        private readonly byte[] _data;
        public int Length { get; private set; }

        public SourceStream(byte[] data)
        {
            _data = data;
            Length = _data.Length;
        }

        /// <summary>
        /// Decodes UTF-8 bytes from Position up to the next zero byte and moves Position past that
        /// terminator. For example, with the data "ab\0c" and Position 0, index is 2, the result is
        /// "ab" and Position becomes 3.
        /// </summary>
        public string ReadString()
        {
            int index = 0;
            for (int i = Position; i < _data.Length; i++)
            {
                if (_data[i] == 0x00)
                {
                    index = i;
                    break;
                }
            }
            // An index of 0 covers two cases, no terminator found and a terminator at byte 0; in
            // both cases the method returns an empty string and Position does not move.
            if (index == 0)
            {
                return "";
            }

            string tmp = System.Text.Encoding.UTF8.GetString(_data, Position, index - Position);
            // This amounts to Position = index + 1, the byte just after the terminator.
            Position += (index + 1) - Position;
            return tmp;
        }

        public byte ReadByte() { return _data[Position++]; }

        /// <summary>
        /// Casts one byte straight to a char, so only code points 0 to 255 can come out.
        /// </summary>
        public char ReadChar() { return (char)_data[Position++]; }

        public byte[] ReadBytes(int count)
        {
            byte[] tmp = new byte[count];
            Array.Copy(_data, Position, tmp, 0, count);
            Position += count;
            return tmp;
        }

        /// <summary>
        /// Returns every byte left and leaves Position at the end; if the stream is already at the
        /// end, the result is an empty array.
        /// </summary>
        public byte[] ReadFollowing()
        {
            byte[] tmp = new byte[_data.Length - Position];
            Array.Copy(_data, Position, tmp, 0, _data.Length - Position);
            Position = _data.Length;
            return tmp;
        }

        public float ReadSingle()
        {
            float value = BitConverter.ToSingle(_data, Position);
            Position += 4;
            return value;
        }

        public short ReadShort()
        {
            short value = BitConverter.ToInt16(_data, Position);
            Position += 2;
            return value;
        }

        public ushort ReadUShort()
        {
            ushort value = BitConverter.ToUInt16(_data, Position);
            Position += 2;
            return value;
        }

        /// <summary>
        /// Reads four bytes as a 32-bit int.
        /// </summary>
        public int ReadLong()
        {
            int value = BitConverter.ToInt32(_data, Position);
            Position += 4;
            return value;
        }

        /// <summary>
        /// Consumes one byte; any nonzero value reads as true.
        /// </summary>
        public bool ReadBool() { return BitConverter.ToBoolean(_data, Position++); }
    }
}
