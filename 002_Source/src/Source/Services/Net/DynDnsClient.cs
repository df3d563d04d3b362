using System;
using System.Net;
using System.Web;
namespace BrileRex.Net
{
    /// <summary>
    /// DynDns update client, supports all options
    /// </summary>
    public class DynDnsClient : IDisposable
    {
        #region Variables
        #region Constructor
        public DynDnsClient() { }
        #endregion

        #region Protected
        /// <summary>
        /// Commit sets this on replies that a retry cannot cure, and only Unlock clears it.
        /// </summary>
        private bool _Locked = false;
        private DynDnsSystem _System = DynDnsSystem.DynDns;
        #endregion
        #region Privates
        private IPAddress _LastUpdatedIP = IPAddress.Any;
        private DateTime _LastUpdated = DateTime.MinValue;
        private string _Username = "";
        private string _Password = "";
        private string _ServiceUrl = "";
        private string _Hostname = "";
        private IPAddress _NewIP = IPAddress.Any;
        private DynDnsWildcard _Wildcard = DynDnsWildcard.Off;
        private DynDnsOffline _Offline = DynDnsOffline.No;
        private string _MX = "";
        private DynDnsBackMX _BackMX = DynDnsBackMX.No;
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// True if client if locked, ie can't connect. DynDns Client will autolock for the following reasons, and can not be overriden: BadAuth, NoHost, NotFQDN, NumHost, Yours. The rest is to be considered fatal erros, such as your Ip is banned
        /// </summary>
        public bool Locked { get { return _Locked; } }


        //More info:http://www.dyndns.com/developers/specs/flow.html
        #region Client Variables
        /// <summary>
        /// IP of last update. Must be the same as GetHostaddress(Hostname), before update is rejected as same-ip.
        /// </summary>
        public IPAddress LastUpdatedIP { get { return _LastUpdatedIP; } set { _LastUpdatedIP = value; } }
        /// <summary>
        /// Timestamp of last update
        /// </summary>
        public DateTime LastUpdated { get { return _LastUpdated; } set { _LastUpdated = value; } }
        /// <summary>
        /// Credential username
        /// </summary>
        public string Username { get { return _Username; } set { _Username = value; } }
        /// <summary>
        /// Credential password
        /// </summary>
        public string Password { get { return _Password; } set { _Password = value; } }
        /// <summary>
        /// URL to send update requests. Used to override official update url if enforced.
        /// </summary>
        public string ServiceUrl { get { return _ServiceUrl; } set { _ServiceUrl = value; } }
        /// <summary>
        /// Hostname to update
        /// </summary>
        public string Hostname { get { return _Hostname; } set { _Hostname = value; } }
        /// <summary>
        /// What IP the domain should resolve to
        /// </summary>
        public IPAddress NewIP { get { return _NewIP; } set { _NewIP = value; } }
        #endregion
        #region Client / Server Variables
        /// <summary>
        /// Configure wildcard settings on host (Paid feature)
        /// </summary>
        public DynDnsWildcard Wildcard { get { return _Wildcard; } set { _Wildcard = value; } }
        /// <summary>
        /// Which DynDns service to use
        /// </summary>
        public DynDnsSystem System { get { return _System; } set { _System = value; } }
        /// <summary>
        /// Take host offline (Paid feature)
        /// </summary>
        public DynDnsOffline Offline { get { return _Offline; } set { _Offline = value; } }
        /// <summary>
        /// Enable/disable MX support (Paid feature)
        /// </summary>
        public string MX { get { return _MX; } set { _MX = value; } }
        /// <summary>
        /// Specify wildcard settings on MX (Paid feature)
        /// </summary>
        public DynDnsBackMX BackMX { get { return _BackMX; } set { _BackMX = value; } }
        #endregion
        #endregion
        
        #region Methods
        /// <summary>
        /// Sends the Dyndns update request
        /// </summary>
        /// <returns><code>DynDnsStatusCode</code></returns>
        public DynDnsStatusCode Commit(bool ForceCommit)
        {
            #region Check if locked
            // This is checked first, so a locked client never reaches the network, even with
            // ForceCommit.
            if (_Locked)
            {
                throw new DynDnsLockedException();
            }
            #endregion
            #region Check for null
            // An empty string counts the same as null for all four required settings.
            if (string.IsNullOrEmpty(_ServiceUrl))
            {
                throw new ArgumentNullException("ServiceUrl", "ServiceUrl has to be specified before calling Commit()");
            }
            if (string.IsNullOrEmpty(_Hostname))
            {
                throw new ArgumentNullException("Hostname", "Hostname has to be specified before calling Commit()");
            }
            if (string.IsNullOrEmpty(_Username))
            {
                throw new ArgumentNullException("Username", "Username has to be specified before calling Commit()");
            }
            if (string.IsNullOrEmpty(_Password))
            {
                throw new ArgumentNullException("Password", "Password has to be specified before calling Commit()");
            }
            #endregion
            #region Validate IP
            //This is a failsafe, even if the server would reject it aswell, we don't need to bother the server more than absolutely neccecary 
            if (!ForceCommit && _LastUpdatedIP.ToString() == _NewIP.ToString())
            {
                // The two addresses are compared by their text form, and ForceCommit skips the
                // check. Both start as IPAddress.Any, so an unforced first Commit throws unless
                // NewIP was changed.
                throw new DynDnsSameIPException();
            }
            #endregion
            #region Construct Handshake
            //Construct Url
            string ConstructedUrl = _ServiceUrl;
            // Makes sure there is a '?'. Any existing query text after it is then cut away, so
            // only the parameters below are sent. For example, "host/update?x=1" becomes
            // "host/update?".
            if (ConstructedUrl.IndexOf('?') == -1)
            {
                ConstructedUrl += '?';
            }
            if (!ConstructedUrl.EndsWith("?"))
            {
                ConstructedUrl = ConstructedUrl.Remove(ConstructedUrl.IndexOf('?') + 1);
            }
            //Append parameters
            ConstructedUrl += "hostname=" + HttpUtility.UrlEncode(_Hostname) + "&";
            // Each parameter ends with '&', which leaves one trailing '&'. Enum values go out as
            // their ToString names.
            ConstructedUrl += "myip=" + HttpUtility.UrlEncode(_NewIP.ToString()) + "&";
            ConstructedUrl += "wildcard=" + HttpUtility.UrlEncode(_Wildcard.ToString()) + "&";
            // An empty MX sends "mx=" with no value.
            ConstructedUrl += "mx=" + HttpUtility.UrlEncode(_MX.ToString()) + "&";
            ConstructedUrl += "backmx=" + HttpUtility.UrlEncode(_BackMX.ToString()) + "&";
            ConstructedUrl += "offline=" + HttpUtility.UrlEncode(_Offline.ToString()) + "&";           
            // Only the system value is lower-cased; the other enum names are sent as declared.
            ConstructedUrl += "system=" + HttpUtility.UrlEncode(_System.ToString().ToLower()) + "&";
            #endregion
            #region Send Request
            //Prepare the request
            WebClient WC = new WebClient();
            WC.Credentials = new NetworkCredential(_Username, _Password);
            WC.Headers.Add("user-agent", "SelteTra Software - DynDnsLib - 1.0");
            string resultstr = "";
            try
            {
                resultstr = WC.DownloadString(ConstructedUrl);
            }
            catch (WebException e)
            {
                // Without a response there is no status text, so the transport error is rethrown.
                // An HTTP error body is read and parsed like a normal reply.
                if (e.Response == null)
                {
                    throw;
                }
                global::System.IO.StreamReader sr = new global::System.IO.StreamReader(e.Response.GetResponseStream());
                resultstr = sr.ReadToEnd();
                sr.Close();
            }
            #endregion
            //NoteL Messages can be followed by a space and additional text. 
            if (resultstr.IndexOf(' ') > -1)
            {
                resultstr = resultstr.Remove(resultstr.IndexOf(' '));
            }
            #region Parse Status Code
            // Matching ignores case. Replies that mean the credentials, host or ownership are
            // wrong lock the client, and so does "911". Anything else, including an empty reply,
            // returns without locking.
            switch (resultstr.ToLower())
            {
                case "badsys":
                    return DynDnsStatusCode.BadSys;
                case "badagent":
                    return DynDnsStatusCode.BadAgent;
                case "badauth":
                    _Locked = true; 
                    return DynDnsStatusCode.BadAuth;
                case "!donator":
                    _Locked = true; 
                    return DynDnsStatusCode.Donator;
                case "good":
                    // Only "good" and "nochg" record the time and IP, and that IP drives the
                    // same-IP check on the next Commit.
                    _LastUpdated = DateTime.Now; _LastUpdatedIP = NewIP; 
                    return DynDnsStatusCode.Good;
                case "nochg":
                    _LastUpdated = DateTime.Now; _LastUpdatedIP = NewIP; 
                    return DynDnsStatusCode.NoChg;
                case "notfqdn":
                    _Locked = true; return DynDnsStatusCode.NotFQDN;
                case "nohost":
                    _Locked = true; 
                    return DynDnsStatusCode.NoHost;
                case "!yours":
                    _Locked = true; 
                    return DynDnsStatusCode.Yours;
                case "numhost":
                    _Locked = true; 
                    return DynDnsStatusCode.NumHost;
                case "abuse":
                    return DynDnsStatusCode.Abuse;
                case "dnserr":
                    return DynDnsStatusCode.DnsErr;
                case "911":
                    _Locked = true; 
                    return DynDnsStatusCode.E911;
                default:
                    return DynDnsStatusCode.Unknown;
            }
            #endregion
        }

        /// <summary>
        /// Unlocks the client
        /// </summary>
        public void Unlock()
        {
            // Lets Commit run again; nothing checks that the cause of the lock was dealt with.
            _Locked = false;
        }

        /// <summary>
        /// Dispose the DynDnsClient
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
    /// <summary>
    /// Exception fired when client is locked
    /// </summary>
    public class DynDnsLockedException : Exception
    {
        /// <summary>
        /// Creates a new DynDnsLockedException
        /// </summary>
        public DynDnsLockedException()
        {
        }
    }
    /// <summary>
    /// Exception fired when ip on Dns is the same as now
    /// </summary>
    public class DynDnsSameIPException : Exception
    {
        /// <summary>
        /// Creates a new DynDnsSameIPException
        /// </summary>
        public DynDnsSameIPException()
        {
        }
    }
}
