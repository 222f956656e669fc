using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using TinyServer.Dao;
using TinyServer.PO;
using TinyServer.Service.Others;
using Xunit;

namespace TinyServer.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private static Process StartProgram()
        {
            // The built program runs as a separate process on its own ports 8891 and 8892. Reading
            // its first line waits until it has printed them.
            Process process = Process.Start(new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardOutput = true });
            Assert.Equal("TinyServer: TCP port 8891, UDP port 8892", process.StandardOutput.ReadLine());
            return process;
        }

        [Fact]
        public void MainPrintsItsPortsServesAndReloadsSessionsAfterRestart()
        {
            Process process = StartProgram();
            try
            {
                using (UdpClient udp = new UdpClient(0))
                {
                    Assert.Equal("0", Server.HeartBeat(udp, "<HB uid=\"restart1\" up=\"1\" down=\"2\"/>", 8892).Attribute("mark").Value);
                }
            }
            finally
            {
                // The process is killed rather than shut down. restart1 can only come back on the
                // second run from what the first run had already stored.
                process.Kill();
                process.WaitForExit();
            }
            process = StartProgram();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 8891))
                {
                    (short error, string body) = Server.Request(client.GetStream(), 9, "restart1", "");
                    Assert.Equal(0, error);
                    // The ip is the address the heartbeat came from.
                    Assert.Contains("uid=\"restart1\" ip=\"127.0.0.1\"", body);
                }
            }
            finally
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        [Fact]
        public void UnknownCommandFailsWithoutBodyAndTheConnectionGoesOn()
        {
            using (TcpClient client = new TcpClient("127.0.0.1", Server.TcpPort))
            {
                (short error, string body) = Server.Request(client.GetStream(), 99, "", "");
                Assert.NotEqual(0, error);
                Assert.Equal("", body);
                (error, body) = Server.Request(client.GetStream(), 5, "", "");
                Assert.Equal(0, error);
                // Command 5 answers with the server's current time as text.
                Assert.True(DateTime.Now - DateTime.Parse(body) < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void HeartBeatIsAnsweredWithTheMarkAndAddsToTheSession()
        {
            using (UdpClient udp = new UdpClient(0))
            {
                // This malformed datagram must be ignored, and the heartbeat that follows must
                // still get its reply.
                udp.Send(new byte[] { 1, 2, 3 }, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, Server.UdpPort));
                Assert.Equal("<HB mark=\"0\" />", Server.HeartBeat(udp, "<HB uid=\"u1\" up=\"10\" down=\"20\"/>").ToString());
                Assert.Equal(1, Server.Scalar("SELECT status FROM tbl_client_session WHERE uid='u1'"));
                ClientSessionPool.GetInstance().GetSession("u1").SetMark(ClientSession.MARK_DECRYPT);
                // "x" is not a number, so down adds nothing. up becomes 10 + 5 = 15 and down stays
                // at 20.
                Assert.Equal("<HBEX mark=\"2\" />", Server.HeartBeat(udp, "<HBEX uid=\"u1\" up=\"5\" down=\"x\" system_port=\"80\"/>").ToString());
            }
            ClientSession session = ClientSessionPool.GetInstance().GetSession("u1");
            Assert.Equal((15, 20, 0, 80, true), (session.totalSendSize, session.totalRecvSize, session.recvSize, session.servPort, session.bHBEX));
            Assert.Equal(2, Server.Scalar("SELECT mark FROM tbl_client_session WHERE uid='u1'"));
            session.wid = "w1";
            SessionDao.UpdateSession(session);
            Assert.Equal("w1", SessionDao.GetAllSessions().Find(s => s.uid == "u1").wid);
        }

        [Fact]
        public void GlobalTrafficCountsTheLastFiveSeconds()
        {
            Server.Request(5);
            Assert.NotEqual("0", Server.Xml(10).Attribute("up").Value);
            // After 5.5 seconds only this request falls within the five-second window, and its
            // 48-byte header is the "48" in down.
            Thread.Sleep(5500);
            System.Xml.Linq.XElement traffic = Server.Xml(10);
            Assert.Equal(("0", "48"), (traffic.Attribute("up").Value, traffic.Attribute("down").Value));
        }
    }
}
