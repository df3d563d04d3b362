// Stand-in Source game server (stubs/StandIns), UDP on 127.0.0.1, its values from the data file: answers
// A2S_INFO, the challenge request, A2S_PLAYER and A2S_RULES (only with the challenge it gave that caller;
// the rules in split packets when they don't fit in one packet of its size) and A2A_PING, in the layout
// that SourceQuery reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    class GameServer
    {
        private Dictionary<string, List<string>> _data;
        private Dictionary<string, byte[]> _challenges = new Dictionary<string, byte[]>();
        private Random _random = new Random();
        private UdpClient _socket;
        private int _packetSize;

        public GameServer(Dictionary<string, List<string>> data, int packetSize)
        {
            this._data = data;
            this._packetSize = packetSize;
        }

        public void Start(int port)
        {
            this._socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(delegate()
            {
                while (true)
                {
                    IPEndPoint caller = null;
                    byte[] request = this._socket.Receive(ref caller);
                    Answer(request, caller);
                }
            }) { IsBackground = true }.Start();
        }

        private string Value(string key)
        {
            return this._data[key][0];
        }

        private void Answer(byte[] request, IPEndPoint caller)
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            writer.Write(-1);
            switch (request.Length > 4 ? request[4] : 0)
            {
                case (byte)'T':
                    writer.Write((byte)'I');
                    writer.Write((byte)7);
                    foreach (string key in new string[] { "name", "map", "game", "description" })
                    {
                        WriteString(writer, Value(key));
                    }
                    writer.Write(short.Parse(Value("appid")));
                    writer.Write((byte)this._data["player"].Count);
                    writer.Write(byte.Parse(Value("maxplayers")));
                    writer.Write(byte.Parse(Value("bots")));
                    writer.Write((byte)Value("mode")[0]);
                    writer.Write((byte)Value("os")[0]);
                    writer.Write(byte.Parse(Value("password")));
                    writer.Write(byte.Parse(Value("secure")));
                    WriteString(writer, Value("version"));
                    break;
                case 0x57:
                    byte[] challenge = new byte[4];
                    this._random.NextBytes(challenge);
                    this._challenges[caller.ToString()] = challenge;
                    writer.Write((byte)'A');
                    writer.Write(challenge);
                    break;
                case 0x55:
                    if (!HasChallenge(request, caller))
                        return;
                    writer.Write((byte)'D');
                    writer.Write((byte)this._data["player"].Count);
                    byte index = 0;
                    foreach (string player in this._data["player"])
                    {
                        string[] fields = player.Split(',');
                        writer.Write(index++);
                        WriteString(writer, fields[0]);
                        writer.Write(int.Parse(fields[1]));
                        writer.Write(float.Parse(fields[2], CultureInfo.InvariantCulture));
                    }
                    break;
                case 0x56:
                    if (!HasChallenge(request, caller))
                        return;
                    writer.Write((byte)'E');
                    writer.Write((short)this._data["rule"].Count);
                    foreach (string rule in this._data["rule"])
                    {
                        int comma = rule.IndexOf(',');
                        WriteString(writer, rule.Substring(0, comma));
                        WriteString(writer, rule.Substring(comma + 1));
                    }
                    if (reply.Length <= this._packetSize)
                        break;
                    SendSplit(reply.ToArray(), caller);
                    return;
                case 0x69:
                    writer.Write((byte)'j');
                    WriteString(writer, "");
                    break;
                default:
                    return;
            }
            this._socket.Send(reply.ToArray(), (int)reply.Length, caller);
        }

        private bool HasChallenge(byte[] request, IPEndPoint caller)
        {
            byte[] challenge;
            if (!this._challenges.TryGetValue(caller.ToString(), out challenge))
                return false;
            return request.Length == 9 && BitConverter.ToInt32(request, 5) == BitConverter.ToInt32(challenge, 0);
        }

        /// <summary>
        /// Split-packet form: -2, id, total, number, size, then that part of the payload (which starts with -1).
        /// </summary>
        private void SendSplit(byte[] payload, IPEndPoint caller)
        {
            int size = this._packetSize;
            int total = (payload.Length + size - 1) / size;
            int id = this._random.Next();
            for (int number = 0; number < total; number++)
            {
                MemoryStream packet = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(packet);
                writer.Write(-2);
                writer.Write(id);
                writer.Write((byte)total);
                writer.Write((byte)number);
                writer.Write((short)size);
                writer.Write(payload, number * size, Math.Min(size, payload.Length - number * size));
                this._socket.Send(packet.ToArray(), (int)packet.Length, caller);
            }
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            writer.Write(Encoding.UTF8.GetBytes(text + "\0"));
        }
    }
}
