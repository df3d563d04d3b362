/*
 * Queries a Source game server over UDP and stores what it reports: server details, the player
 * list, the rule list, a challenge value or a ping time. Retrieve sends one of the static request
 * arrays, collects the reply datagrams, reassembling split replies by packet number, and hands
 * them to Parse, which joins them and fills the fields matching the request. Requests are
 * recognised by reference, so callers must pass the static arrays themselves. The player and rule
 * requests carry the challenge stored by the last challenge reply, so that request has to come
 * first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;

namespace BrileRex.Net.GameQuery
{
    public struct Player
    {
        public byte Index { get; internal set; }
        public string Name { get; internal set; }
        public int Kills { get; internal set; }
        public TimeSpan Time { get; internal set; }

        /// <summary>
        /// Example: Index 3 and Name "bob" give "#3 bob".
        /// </summary>
        public override string ToString()
        {
            return "#" + Index.ToString() + " " + Name;
        }
    }

    public struct Rule
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
    }

    public class SourceQuery
    {
        public static byte[] A2A_PING = { 0xFF, 0xFF, 0xFF, 0xFF, 0x69 };

        public static byte[] A2S_SERVERQUERY_GETCHALLENGE = { 0xFF, 0xFF, 0xFF, 0xFF, 0x57 };
        public static byte[] A2S_INFO = Encoding.GetEncoding("latin1").GetBytes("ÿÿÿÿTSource Engine Query");
        public static byte[] A2S_PLAYER = { 0xFF, 0xFF, 0xFF, 0xFF, 0x55, 0x00, 0x00, 0x00, 0x00 };
        public static byte[] A2S_RULES = { 0xFF, 0xFF, 0xFF, 0xFF, 0x56, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Cleared and refilled by Parse on each valid player reply; the Players view reads this
        /// list directly.
        /// </summary>
        List<Player> _players = new List<Player>();
        List<Rule> _rules = new List<Rule>();

        private EndPoint _server = null;
        private Socket _client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        /// <summary>
        /// Holds the four bytes from the last challenge reply; ApplyChallenge copies them into
        /// player and rule requests.
        /// </summary>
        private byte[] _challenge = new byte[4];
        /// <summary>
        /// One slot per fragment of the current reply, indexed by packet number; reset to null at
        /// the start of every Retrieve.
        /// </summary>
        private byte[][] _packets;

        /// <summary>
        /// TickCount values taken after sending and after each received datagram; their difference
        /// becomes Ping.
        /// </summary>
        private int _queryStart = 0;
        private int _queryEnd = 0;

        public string Name { get; protected set; }
        public string Map { get; protected set; }
        public string Game { get; protected set; }
        public string Description { get; protected set; }
        public string GameVersion { get; protected set; }

        public SteamApp SteamAppId { get; protected set; }
        public byte BotCount { get; protected set; }
        public OperatingSystem OS { get; protected set; }
        public OperationMode Mode { get; protected set; }

        public bool Secure { get; protected set; }
        public int PlayerCount { get; protected set; }
        public int PlayerMaxCount { get; protected set; }
        public bool Password { get; protected set; }
        public int Ping { get; protected set; }

        /// <summary>
        /// Wraps the live list rather than copying it, so a held view changes when a later player
        /// reply is parsed.
        /// </summary>
        public ReadOnlyCollection<Player> Players
        {
            get { return new ReadOnlyCollection<Player>(_players); }
        }

        public ReadOnlyCollection<Rule> Rules
        {
            get { return new ReadOnlyCollection<Rule>(_rules); }
        }

        /// <summary>
        /// Blocks until the whole reply is in and returns true after parsing it; returns false on a
        /// receive timeout or an unusable split packet number. Each datagram may wait up to 500 ms,
        /// so a reply of several fragments can take longer in total.
        /// </summary>
        public bool Retrieve(EndPoint server, byte[] type)
        {
            _packets = null;
            this._server = server;

            this._client.ReceiveTimeout = 500;

            // Reference comparison: only the static player and rule arrays get the challenge
            // written into their last four bytes.
            if (type == A2S_PLAYER || type == A2S_RULES)
            {
                this._client.SendTo(ApplyChallenge(type), this._server);
            }
            else
            {
                this._client.SendTo(type, this._server);
            }

            _queryStart = Environment.TickCount;

            bool complete = false;
            
            while (!complete)
            {
                byte[] temp = new byte[1400];

                try
                {
                    int length = this._client.ReceiveFrom(temp, ref this._server);
                    byte[] data = new byte[length];

                    Array.Copy(temp, data, length);
                    this._queryEnd = Environment.TickCount;
                    SourceStream stream = new SourceStream(data);
                    int header = stream.ReadLong();

                    if (header == -2)
                    {
                        //split packet response
                        stream.ReadLong();//ID
                        byte totalPackets = stream.ReadByte();
                        byte number = stream.ReadByte();
                        stream.ReadShort();

                        // A packet number of 255 ends the retrieve with false and nothing is
                        // parsed.
                        if (number == 255)
                        {
                            stream.Position -= 3;
                            stream.ReadShort();
                            return false;
                        }

                        // The first fragment to arrive sizes the slot array from its total count;
                        // later fragments are stored by their own number.
                        if (_packets == null)
                        {
                            _packets = new byte[totalPackets][];
                        }

                        // A number outside the slot array, e.g. 3 when the total was 3, also fails
                        // the retrieve.
                        if (number >= _packets.Length)
                        {
                            return false;
                        }

                        _packets[number] = stream.ReadFollowing();
                        complete = true;

                        // Complete only when every slot is filled; a repeated fragment just
                        // overwrites its slot and receiving continues.
                        foreach (byte[] packet in _packets)
                        {
                            if (packet == null)
                            {
                                complete = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //single packet response
                        _packets = new byte[1][];
                        // A single-datagram reply keeps everything after the four header bytes
                        // already read.
                        _packets[0] = this.StripBytes(data, 4);
                        complete = true;
                    }
                }
                catch (SocketException)
                {
                    // Any fragments collected so far are left unparsed.
                    return false;
                }
            }

            Parse(type);

            return true;
        }

        /// <summary>
        /// Removes the number of bytes specified from from the byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private byte[] StripBytes(byte[] data, int count)
        {
            // A count larger than data.Length makes the array length negative and the allocation
            // throws.
            byte[] removed = new byte[data.Length - count];
            Array.Copy(data, count, removed, 0, data.Length - count);
            return removed;
        }

        /// <summary>
        /// Adds the lastest challenge number to the end of the request
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] ApplyChallenge(byte[] data)
        {
            // Writes in place and returns the same array, so the static request arrays keep the
            // last challenge applied.
            data[data.Length - 4] = this._challenge[0];
            data[data.Length - 3] = this._challenge[1];
            data[data.Length - 2] = this._challenge[2];
            data[data.Length - 1] = this._challenge[3];
            return data;
        }

        private string GetString(byte[] data)
        {
            int zeroat = 0;

            for (int index = 0; index < data.Length; index++)
            {
                if (data[index] == 0)
                {
                    zeroat = index;
                    break;
                }
            }

            if (zeroat == 0) { return ""; }
            return Encoding.GetEncoding("latin1").GetString(data, 0, zeroat);
        }

        private void Parse(byte[] type)
        {
            // Example: fragments of 1200 and 300 bytes give a 1500-byte buffer with the second
            // copied at offset 1200.
            long target = 0;
            long offset = 0;

            foreach (byte[] packet in this._packets)
            {
                target += packet.LongLength;
            }

            byte[] joined = new byte[target];

            foreach (byte[] packet in this._packets)
            {
                Array.Copy(packet, 0, joined, offset, packet.Length);
                offset += packet.Length;
            }

            SourceStream stream = new SourceStream(joined);

            // Each branch checks the reply's first character and returns after filling its fields;
            // an unexpected character leaves every field unchanged.
            if (type == A2S_SERVERQUERY_GETCHALLENGE)
            {
                char header = stream.ReadChar();

                if (header == 'A')
                {
                    this._challenge = stream.ReadBytes(4);
                    return;
                }
            }

            if (type == A2S_INFO)
            {
                char header = stream.ReadChar();

                if (header == 'I')
                {
                    stream.ReadByte();//protocol
                    Name = stream.ReadString();
                    Map = stream.ReadString();
                    Game = stream.ReadString();
                    Description = stream.ReadString();
                    // Fields are read in the order the reply lays them out; changing one read
                    // shifts every later field.
                    SteamAppId = (SteamApp)stream.ReadShort();
                    PlayerCount = stream.ReadByte();
                    PlayerMaxCount = stream.ReadByte();
                    BotCount = stream.ReadByte();
                    Mode = (OperationMode)stream.ReadByte();
                    OS = (OperatingSystem)stream.ReadByte();
                    Password = stream.ReadBool();
                    Secure = stream.ReadBool();
                    GameVersion = stream.ReadString();
                    return;
                }
            }

            if (type == A2S_PLAYER)
            {
                char header = stream.ReadChar();

                if (header == 'D')
                {
                    _players.Clear();
                    byte count = stream.ReadByte();

                    for (byte i = 0; i < count; i++)
                    {
                        // Stops early when the data runs out before the announced count.
                        if (stream.Position == stream.Length) { return; }

                        Player player = new Player();
                        player.Index = stream.ReadByte();
                        player.Name = stream.ReadString();
                        player.Kills = stream.ReadLong();
                        // Seconds arrive as a float and are truncated, e.g. 95.7 becomes 95 s,
                        // shown as 00:01:35.
                        player.Time = new TimeSpan(0, 0, (int)stream.ReadSingle());

                        _players.Add(player);
                    }

                    return;
                }
            }

            if (type == A2S_RULES)
            {
                if (stream.ReadLong() != -1) { stream.Position = 0; }//-1, kept by split packets only
                char header = stream.ReadChar();

                if (header == 'E')
                {
                    _rules.Clear();
                    // The count comes from one byte and the byte after it is skipped, so the loop
                    // runs at most 255 times.
                    byte count = stream.ReadByte();
                    stream.ReadByte();

                    for (short i = 0; i < count; i++)
                    {
                        Rule rule = new Rule();
                        rule.Name = stream.ReadString();
                        rule.Value = stream.ReadString();

                        _rules.Add(rule);
                    }

                    return;
                }
            }

            if (type == A2A_PING)
            {
                char header = stream.ReadChar();
                if (header == 'j')
                {
                    // Milliseconds between sending and the last received datagram, set only for a
                    // reply starting with 'j'.
                    Ping = _queryEnd - _queryStart;
                }
            }
        }
    }
}
