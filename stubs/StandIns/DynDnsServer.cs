// Stand-in for the DynDNS update server (stubs/StandIns): /nic/update?hostname=..&myip=..&system=.. with HTTP
// Basic credentials; keeps an address per dyndns host it serves and answers as the DynDNS update protocol does.
using System.Collections.Generic;
using System.Net;

namespace StandIns
{
    class DynDnsServer : HttpStandIn
    {
        private string _username;
        private string _password;
        private Dictionary<string, string> _addresses = new Dictionary<string, string>();

        public DynDnsServer(string username, string password, string[] hosts)
        {
            this._username = username;
            this._password = password;
            foreach (string host in hosts)
            {
                this._addresses.Add(host, "");
            }
            this._listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
            string host = context.Request.QueryString["hostname"] ?? "";
            string ip = context.Request.QueryString["myip"];
            string system = context.Request.QueryString["system"];
            lock (this._addresses)
            {
                if (identity.Name != this._username || identity.Password != this._password)
                    Send(context, 200, "badauth");
                else if (system != "dyndns" && system != "statdns" && system != "custom")
                    Send(context, 200, "badsys");
                else if (host.IndexOf('.') < 0)
                    Send(context, 200, "notfqdn");
                else if (system != "dyndns" || !this._addresses.ContainsKey(host))
                    Send(context, 200, "nohost");
                else if (this._addresses[host] == ip)
                    Send(context, 200, "nochg " + ip);
                else
                {
                    this._addresses[host] = ip;
                    Send(context, 200, "good " + ip);
                }
            }
        }
    }
}
