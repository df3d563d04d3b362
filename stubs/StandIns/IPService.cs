// Stand-in for the IP service (stubs/StandIns), reached as vps.ipservice.example through stubs/hosts:
// writes the address it sees the caller at, and closes.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    static class IPService
    {
        public static void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(delegate()
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] address = Encoding.ASCII.GetBytes(((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString());
                        client.GetStream().Write(address, 0, address.Length);
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
