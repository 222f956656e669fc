using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using TinyServer.Service.Others;
using Xunit;

namespace TinyServer.Tests
{
    /// <summary>
    /// Every class in the "server" collection shares one database that is emptied only once, so
    /// each test uses its own uids.
    /// </summary>
    [Collection("server")]
    public class PolicyOSTests
    {
        [Fact]
        public void GetPoliciesListsTheUidsPoliciesAndClearsBitZeroOfItsMark()
        {
            // pol2's row must not be listed, because command 21 returns only the requesting uid's
            // policies.
            Server.Sql("INSERT INTO tbl_policy VALUES ('pol1', 0, 'basic', '2026-01-02 03:04:05'), ('pol1', 3, 'usb', '2026-01-03 00:00:00'), ('pol2', 4, 'other', NOW())");
            using (UdpClient udp = new UdpClient(0))
            {
                // The heartbeat creates pol1's session, which GetSession below depends on.
                Server.HeartBeat(udp, "<HB uid=\"pol1\"/>");
            }
            // Mark 3 has bits 0 and 1 set. After command 21 it must read 2, with bit 0 cleared in
            // both the pool and tbl_client_session.
            ClientSessionPool.GetInstance().GetSession("pol1").SetMark(3);
            XElement policies = Server.Xml(21, "pol1");
            Assert.Equal(new[] { "0:basic:2026-01-02 03:04:05", "3:usb:2026-01-03 00:00:00" }, policies.Elements("Policy").Select(p => p.Attribute("policyId").Value + ":" + p.Attribute("additional").Value + ":" + p.Attribute("time").Value));
            Assert.Equal(2, ClientSessionPool.GetInstance().GetSession("pol1").GetMark());
            Assert.Equal(2, Server.Scalar("SELECT mark FROM tbl_client_session WHERE uid='pol1'"));

            XElement detail = Server.Xml(22, "pol1", "<policy id=\"3\"/>");
            Assert.Equal(("usb", "2026-01-03 00:00:00"), (detail.Element("additional").Value, detail.Attribute("time").Value));
            // Policy 9 has no row, so command 22 must report a nonzero error.
            Assert.NotEqual(0, Server.Request(22, "pol1", "<policy id=\"9\"/>").error);
        }

        [Fact]
        public void GetAppBanListSendsTheStoredXml()
        {
            Server.Sql("INSERT INTO tbl_appban VALUES ('os1', '<apps/>', '60')");
            XElement ban = Server.Xml(12, "os1");
            Assert.Equal(("60", "<apps/>", "os1"), (ban.Attribute("liveTime").Value, ban.Attribute("xml").Value, ban.Attribute("uid").Value));
        }

        [Fact]
        public void GetGPolicyInfoSendsTheStoredXml()
        {
            Server.Sql("INSERT INTO tbl_gpolicy VALUES ('os1', '<g/>')");
            Assert.Equal("<g/>", Server.Xml(13, "os1").Element("policyXml").Value);
        }

        [Fact]
        public void GetDevConInfoSendsTheStoredXml()
        {
            Server.Sql("INSERT INTO tbl_devcon VALUES ('os1', '<dev/>')");
            Assert.Equal("<dev/>", Server.Xml(14, "os1").Attribute("xml").Value);
        }

        [Fact]
        public void GetRegUSBInfoReadsTheDiskNamedByTheRequest()
        {
            Server.Sql("INSERT INTO tbl_regudisk VALUES ('disk1', 'Stick', '2026-02-03 04:05:06', '2026-01-01 00:00:00', 'sales')");
            XElement disk = Server.Xml(15, "os1", "<request id=\"disk1\"/>");
            Assert.Equal(("disk1", "Stick", "2026-02-03 04:05:06", "2026-01-01 00:00:00", "sales"), (disk.Attribute("id").Value, disk.Attribute("friname").Value, disk.Attribute("lastusedate").Value, disk.Attribute("regdate").Value, disk.Attribute("remark").Value));
            Assert.NotEqual(0, Server.Request(15, "os1", "<request id=\"nodisk\"/>").error);
        }

        [Fact]
        public void ACKPowerMarkSucceeds()
        {
            Assert.Equal((0, ""), Server.Request(16, "os1"));
        }

        [Fact]
        public void GetROUDInfoSendsTheUidsRow()
        {
            Server.Sql("INSERT INTO tbl_roudisk VALUES ('os1', 'r', 'w', 'x', 'id1;id2', 3)");
            Assert.Equal(new[] { "r", "w", "x", "id1;id2", "3", "os1" }, Server.Xml(17, "os1").Elements().Select(e => e.Value));
        }

        [Fact]
        public void APidOrIdThatIsNotANumberSkipsOnlyThatLogEntry()
        {
            // The entry with id "x" is skipped. Entries 1 and 2 are still stored, and the request
            // as a whole succeeds.
            Assert.Equal(0, Server.Request(18, "log1", "<PowerEvents><e id=\"1\" time=\"t1\" additional=\"a\"/><e id=\"x\"/><e id=\"2\" time=\"t2\"/></PowerEvents>").error);
            Assert.Equal(new object[] { 1, 2 }, Server.Column("SELECT id FROM tbl_system_powerlog WHERE uid='log1' ORDER BY id"));
            // An empty pid is skipped in the same way as a non-numeric one.
            Assert.Equal(0, Server.Request(19, "log1", "<APPLogs><l pid=\"7\" sha256=\"s\" file=\"f\"/><l pid=\"\"/><l pid=\"8\"/></APPLogs>").error);
            Assert.Equal(new object[] { 7, 8 }, Server.Column("SELECT pid FROM tbl_app_log WHERE uid='log1' ORDER BY pid"));
        }

        [Fact]
        public void AUidWithNoRowGetsAnErrorAndTheServerGoesOn()
        {
            // Each of these commands reads a per-uid row. Having none must give an error, and the
            // server must keep answering.
            foreach (short command in new short[] { 12, 13, 14, 17 })
            {
                Assert.NotEqual(0, Server.Request(command, "norow").error);
            }
            // Command 16 reads no row, so it succeeds even for an unknown uid.
            Assert.Equal(0, Server.Request(16, "norow").error);
        }
    }
}
