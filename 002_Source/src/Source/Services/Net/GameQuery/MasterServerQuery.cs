using System;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace BrileRex.Net.GameQuery
{
    public class SourceMasterQuery
    {
        public Region Region { get; set; }
        public string Filter { get; set; }
        public int ServerCount { get; private set; }
        public int ServerLimit { get; set; }
        public event MasterServerReplyHandler MasterServerReply;

        private UdpClient _client = new UdpClient();
        /// <summary>
        /// Resolved once for the class and shared by every instance; Receive overwrites it by
        /// reference with the endpoint that answered.
        /// </summary>
        private static IPEndPoint _server = new IPEndPoint(Dns.GetHostAddresses("hl2master.steampowered.com")[0], 27011);
        private string _nextSet = "0.0.0.0:0";

        public SourceMasterQuery()
        {
            ServerLimit = 500;//Valve havde 1500 som default... (23/1-2006)
            // Each batch is awaited for at most five seconds; if none arrives, Receive throws a
            // SocketException out of Refresh.
            _client.Client.ReceiveTimeout = 5000;
        }

        public void Refresh()
        {
            // ServerCount is reset only by a call starting from the zero seed, so it keeps
            // counting across the recursive batch calls.
            if (this._nextSet == "0.0.0.0:0") { this.ServerCount = 0; }
            byte[] buffeFirst = { 0x31, (byte)this.Region };
            byte[] buffeSecond = Encoding.UTF8.GetBytes(this._nextSet + "\0" + this.Filter + "\0");
            byte[] buffer = new byte[buffeFirst.Length + buffeSecond.Length];

            Array.Copy(buffeFirst, buffer, buffeFirst.Length);
            Array.Copy(buffeSecond, 0, buffer, buffeFirst.Length, buffeSecond.Length);

            _client.Send(buffer, buffer.Length, _server);

            byte[] data = _client.Receive(ref _server);

            SourceStream stream = new SourceStream(data);
            stream.ReadLong();
            stream.ReadShort();
            string lastServerIP = "0.0.0.0:0";
            while (stream.Position < stream.Length)
            {
                byte ip0 = stream.ReadByte();
                byte ip1 = stream.ReadByte();
                byte ip2 = stream.ReadByte();
                byte ip3 = stream.ReadByte();
                ushort port = (ushort)IPAddress.NetworkToHostOrder((short)stream.ReadUShort());

                lastServerIP = ip0.ToString() + "." + ip1.ToString() + "." + ip2.ToString() + "." + ip3.ToString() + ":" + port.ToString();
                if (lastServerIP == "0.0.0.0:0") { return; }
                this.ServerCount++;
                if (this.MasterServerReply != null) { this.MasterServerReply(this, new MasterServerReplyEventArgs(ip0.ToString() + "." + ip1.ToString() + "." + ip2.ToString() + "." + ip3.ToString(),port)); }
                if (this.ServerCount >= this.ServerLimit) { return; }
            }
            if (lastServerIP != "0.0.0.0:0") { this._nextSet = lastServerIP; try { this.Refresh(); } finally { this._nextSet = "0.0.0.0:0"; } }
        }
    }

    /// <summary>
    /// The EventArgs used when a masterServerQuery recives a result from a server
    /// </summary>
    public class MasterServerReplyEventArgs : EventArgs
    {
        public string Adress { get; private set; }
        public int Port { get; private set; }

        public MasterServerReplyEventArgs(string adress, int port)
        {
            Adress = adress;
            Port = port;
        }
    }
}
