// Stand-in Source master server (stubs/StandIns), UDP on 127.0.0.1, reached as hl2master.steampowered.com
// through stubs/hosts. To 0x31, region, "seed\0filter\0" it answers FF FF FF FF 66 0A and the next batch of
// its list after the seed (4 address bytes, then the port in network order), the last batch
// ending with 0.0.0.0:0.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    class MasterServer
    {
        private List<string> _servers;
        private int _batch;

        public MasterServer(List<string> servers, int batch)
        {
            this._servers = servers;
            this._batch = batch;
        }

        public void Start(int port)
        {
            UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(delegate()
            {
                while (true)
                {
                    IPEndPoint caller = null;
                    byte[] request = socket.Receive(ref caller);
                    if (request.Length < 3 || request[0] != 0x31)
                        continue;
                    string seed = Encoding.ASCII.GetString(request, 2, System.Array.IndexOf(request, (byte)0, 2) - 2);
                    int first = this._servers.IndexOf(seed) + 1;
                    List<string> batch = this._servers.GetRange(first, System.Math.Min(this._batch, this._servers.Count - first));
                    if (first + batch.Count == this._servers.Count)
                        batch.Add("0.0.0.0:0");

                    MemoryStream reply = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(reply);
                    writer.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x66, 0x0A });
                    foreach (string server in batch)
                    {
                        string[] parts = server.Split(':');
                        writer.Write(IPAddress.Parse(parts[0]).GetAddressBytes());
                        writer.Write(IPAddress.HostToNetworkOrder((short)ushort.Parse(parts[1])));
                    }
                    socket.Send(reply.ToArray(), (int)reply.Length, caller);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
