using System;
using System.Collections.Generic;
using System.Net;
using BrileRex.Net;
using BrileRex.Net.GameQuery;
using Xunit;

namespace BrileRex.Tests
{
    /// <summary>
    /// Against the stand-ins that stubs/run-with-stand-ins.sh starts, with the values of stubs/gameserver.txt.
    /// </summary>
    public class GameQueryTests
    {
        static readonly IPEndPoint GameServer = new IPEndPoint(IPAddress.Loopback, 27015);
        static readonly IPEndPoint SplittingGameServer = new IPEndPoint(IPAddress.Loopback, 27016);

        [Fact]
        public void SourceQueryReadsInfoPlayersRulesAndPing()
        {
            SourceQuery query = new SourceQuery();

            Assert.True(query.Retrieve(GameServer, SourceQuery.A2S_INFO));
            Assert.Equal("Beaver Dam Server", query.Name);
            Assert.Equal("de_dust2", query.Map);
            Assert.Equal("cstrike", query.Game);
            Assert.Equal("Counter-Strike: Source", query.Description);
            Assert.Equal(SteamApp.CounterStrikeSource, query.SteamAppId);
            Assert.Equal(2, query.PlayerCount);
            Assert.Equal(16, query.PlayerMaxCount);
            Assert.Equal(1, query.BotCount);
            Assert.Equal(OperationMode.Dedicated, query.Mode);
            Assert.Equal(BrileRex.Net.GameQuery.OperatingSystem.Linux, query.OS);
            Assert.False(query.Password);
            Assert.True(query.Secure);
            Assert.Equal("1.0.0.34", query.GameVersion);

            // a second round replaces the lists; the rules come in one packet, then split
            foreach (IPEndPoint server in new IPEndPoint[] { GameServer, SplittingGameServer })
            {
                Assert.True(query.Retrieve(server, SourceQuery.A2S_SERVERQUERY_GETCHALLENGE));
                Assert.True(query.Retrieve(server, SourceQuery.A2S_PLAYER));
                Assert.Equal(new[] { "Beaver 12 00:05:00", "Rex 3 00:02:05" },
                    new List<Player>(query.Players).ConvertAll(p => p.Name + " " + p.Kills + " " + p.Time).ToArray());
                Assert.True(query.Retrieve(server, SourceQuery.A2S_RULES));
                Assert.Equal(new[] { "mp_timelimit=30", "sv_gravity=800", "sv_password=" },
                    new List<Rule>(query.Rules).ConvertAll(r => r.Name + "=" + r.Value).ToArray());
            }
            Assert.True(query.Retrieve(GameServer, SourceQuery.A2A_PING));
        }

        [Fact]
        public void SourceQueryFailsWhereNothingAnswers()
        {
            Assert.False(new SourceQuery().Retrieve(new IPEndPoint(IPAddress.Loopback, 27099), SourceQuery.A2S_INFO));
        }

        static readonly string[] MasterList = {
            "127.0.1.1:27015", "127.0.1.2:27016", "127.0.1.3:27015", "127.0.1.4:27017", "127.0.1.5:27015",
            "127.0.1.6:27018", "127.0.1.7:27015", "127.0.1.8:27019", "127.0.1.9:27015", "127.0.1.10:27020" };

        [Fact]
        public void MasterQueryPagesThroughTheList()
        {
            SourceMasterQuery query = new SourceMasterQuery();
            List<string> replies = new List<string>();
            query.MasterServerReply += delegate(object sender, MasterServerReplyEventArgs e) { replies.Add(e.Adress + ":" + e.Port); };

            query.Refresh();

            // the end marker 0.0.0.0:0 is no server
            Assert.Equal(MasterList, replies.ToArray());
            Assert.Equal(MasterList.Length, query.ServerCount);

            // a second refresh starts at the top again
            replies.Clear();
            query.Refresh();
            Assert.Equal(MasterList, replies.ToArray());
            Assert.Equal(MasterList.Length, query.ServerCount);
        }

        [Fact]
        public void MasterQueryStopsAtTheLimit()
        {
            SourceMasterQuery query = new SourceMasterQuery();
            query.ServerLimit = 6;
            List<string> replies = new List<string>();
            query.MasterServerReply += delegate(object sender, MasterServerReplyEventArgs e) { replies.Add(e.Adress + ":" + e.Port); };

            query.Refresh();
            query.Refresh();

            // each refresh has its own limit
            List<string> six = new List<string>(MasterList).GetRange(0, 6);
            Assert.Equal(six, replies.GetRange(0, 6));
            Assert.Equal(six, replies.GetRange(6, replies.Count - 6));
            Assert.Equal(6, query.ServerCount);
        }

        [Fact]
        public void ExternalAddressComesFromTheService()
        {
            Assert.Equal(IPAddress.Loopback, NetHelper.GetExternalIPAddressFromService());
            Assert.Equal(IPAddress.Loopback, NetHelper.GetExternalIPAddress());

            IPEndPoint service = NetHelper.IPAddressService;
            NetHelper.IPAddressService = new IPEndPoint(IPAddress.Loopback, 1299);
            try
            {
                Assert.Same(IPAddress.Any, NetHelper.GetExternalIPAddressFromService());
            }
            finally
            {
                NetHelper.IPAddressService = service;
            }
        }
    }
}
