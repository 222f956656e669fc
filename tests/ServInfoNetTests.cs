using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using TinyServer.Dao;
using TinyServer.PO;
using Xunit;

namespace TinyServer.Tests
{
    [Collection("server")]
    public class ServInfoNetTests
    {
        [Fact]
        public void GetAuthInfoSendsTheLicenceMarkOfANewTerminalAndFailsForAnUnknownUid()
        {
            // The pcMark of 5 is not stored. A newly inserted terminal reads back as mark "0".
            TerminalDao.InsertComputer(new Terminal { pcMark = 5 }, "auth1");
            Assert.Equal("0", Server.Xml(1, "auth1").Attribute("mark").Value);
            Assert.NotEqual(0, Server.Request(1, "nobody").error);
        }

        [Fact]
        public void GetGlobalStateCountsUnreadAlerts()
        {
            Server.Sql("INSERT INTO tbl_alert(uid, state) VALUES ('g1', 0), ('g1', 0), ('g1', 1)");
            // This request runs first so that the up and down counters read by command 2 are not
            // zero.
            Server.Request(5);
            XElement state = Server.Xml(2);
            // Only the two state-0 rows count, and the state-1 row is left out.
            Assert.Equal("2", state.Attribute("unreadalert").Value);
            Assert.Equal("1.0.0.0", state.Attribute("servversion").Value);
            Assert.NotEqual("0", state.Attribute("up").Value);
            Assert.NotEqual("0", state.Attribute("down").Value);
        }

        [Fact]
        public void GetKeySendsTheKeyFileOnlyWhenItIsThere()
        {
            // TSData is a fresh temporary directory, so static/config must be created before the
            // key file can be written.
            Directory.CreateDirectory(Util.ServerProfile.TSData + "static/config");
            string path = Util.ServerProfile.TSData + "static/config/NSec.nKey";
            // File.Delete does not throw when the file is absent. This makes sure the first
            // request sees no key.
            File.Delete(path);
            Assert.NotEqual(0, Server.Request(3).error);
            File.WriteAllText(path, "key");
            Assert.Equal((0, "key"), Server.Request(3));
        }

        [Fact]
        public void GetMachineCodeIsStableAndFindsNoDongle()
        {
            XElement code = Server.Xml(4);
            Assert.Equal("0", code.Attribute("ukey").Value);
            // The code is 64 characters long, and two calls must return identical XML.
            Assert.Equal(64, code.Attribute("code").Value.Length);
            Assert.Equal(code.ToString(), Server.Xml(4).ToString());
        }

        [Fact]
        public void GetServerVersionSendsTheAssemblyVersion()
        {
            Assert.Equal((0, "1.0.0.0"), Server.Request(6));
        }

        [Fact]
        public void GetWebBanListSendsTheUidsRow()
        {
            Server.Sql("INSERT INTO tbl_webbanlist VALUES ('wb1', 'news;games', 'poker', '30', '1')");
            XElement list = Server.Xml(7, "wb1");
            Assert.Equal(new[] { "news;games", "poker", "30", "1" }, list.Elements().Select(e => e.Value));
            Assert.NotEqual(0, Server.Request(7, "nobody").error);
        }

        [Fact]
        public void NetTrafficListsOnlineSessionsMostTrafficFirst()
        {
            using (UdpClient udp = new UdpClient(0))
            {
                Server.HeartBeat(udp, "<HB uid=\"top1\" up=\"100\" down=\"1\"/>");
                Server.HeartBeat(udp, "<HB uid=\"top2\" up=\"500\" down=\"1\"/>");
            }
            // top3 has a session with more traffic than top2 but never sent a heartbeat. It must
            // stay out of the list of online sessions.
            ClientSession offline = Service.Others.ClientSessionPool.GetInstance().GetOrAddSession("top3");
            offline.totalSendSize = 1000;
            string[] uids = Server.Xml(8).Elements().Select(e => e.Attribute("uid").Value).ToArray();
            // top2 sent 500 and top1 sent 100, so top2 comes first.
            Assert.True(System.Array.IndexOf(uids, "top2") < System.Array.IndexOf(uids, "top1"));
            Assert.DoesNotContain("top3", uids);

            XElement user = Server.Xml(9, "top2");
            Assert.Equal(("500", "1"), (user.Attribute("totalUp").Value, user.Attribute("totalDown").Value));
            Assert.NotEqual(0, Server.Request(9, "nobody").error);
        }

        [Fact]
        public void PushForwardCMDSendsThreePushMessagesToTheLastHeartBeat()
        {
            using (UdpClient udp = new UdpClient(0))
            using (UdpClient udpEx = new UdpClient(0))
            {
                Server.HeartBeat(udp, "<HB uid=\"push1\"/>");
                Server.HeartBeat(udpEx, "<HBEX uid=\"push2\"/>");
                Assert.Equal(0, Server.Request(11, "", "<ForwardCMD uid=\"push1\" cmd=\"7\" para=\"x\"/>").error);
                Assert.Equal(0, Server.Request(11, "", "<ForwardCMD uid=\"push2\" cmd=\"8\" para=\"y\"/>").error);
                // Each ForwardCMD results in three UDP pushes to the address of the uid's last
                // heartbeat. An HB session gets a bare PushMsg. An HBEX session gets the PushMsg
                // wrapped in HBEX CMD="4". Each socket buffers its own datagrams, so reading them
                // alternately is fine.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal("<PushMsg cmd=\"7\" para=\"x\" />", Server.Receive(udp).ToString(SaveOptions.DisableFormatting));
                    Assert.Equal("<HBEX CMD=\"4\"><PushMsg cmd=\"8\" para=\"y\" /></HBEX>", Server.Receive(udpEx).ToString(SaveOptions.DisableFormatting));
                }
            }
            // A uid with no session must fail, and the following request shows that the server
            // still answers.
            Assert.NotEqual(0, Server.Request(11, "", "<ForwardCMD uid=\"nobody\" cmd=\"7\" para=\"x\"/>").error);
            Assert.Equal(0, Server.Request(5).error);
        }

        [Fact]
        public void GetOrganizationAndTerminalsJoinsDepartmentsTerminalsAndSessions()
        {
            // d-root has a NULL parent. Only d-sales is checked, with d-root as its parent.
            Server.Sql("INSERT INTO tbl_dept VALUES ('d-root', NULL, 'Head'), ('d-sales', 'd-root', 'Sales')");
            Server.Sql("INSERT INTO tbl_computer(uid, ip, dept, user_name, mark) VALUES ('org-on', '10.0.0.1', 'd-sales', 'ann', 0), ('org-off', '10.0.0.2', 'd-root', 'bob', 0)");
            using (UdpClient udp = new UdpClient(0))
            {
                Server.HeartBeat(udp, "<HB uid=\"org-on\" system_port=\"81\" user_port=\"82\" connection_type=\"3\"/>");
            }
            XElement info = Server.Xml(20);
            XElement sales = info.Element("Organizations").Elements().Single(e => e.Attribute("ID").Value == "d-sales");
            Assert.Equal(("d-root", "Sales"), (sales.Attribute("Parent").Value, sales.Attribute("Name").Value));
            XElement on = info.Element("Terminals").Elements().Single(e => e.Attribute("uid").Value == "org-on");
            XElement off = info.Element("Terminals").Elements().Single(e => e.Attribute("uid").Value == "org-off");
            // org-on's status and ports come from its heartbeat. org-off never sent one, so it
            // reads status 0 and port 0, while its name still comes from tbl_computer.
            Assert.Equal(("1", "81", "82", "3", "ann", "d-sales"), (on.Attribute("status").Value, on.Attribute("system_port").Value, on.Attribute("user_port").Value, on.Attribute("connection_type").Value, on.Attribute("name").Value, on.Attribute("parent_id").Value));
            Assert.Equal(("0", "0", "bob"), (off.Attribute("status").Value, off.Attribute("system_port").Value, off.Attribute("name").Value));
        }
    }
}
