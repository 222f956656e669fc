using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using TinyServer.PO;
using TinyServer.PO.DLP;
using TinyServer.Service.Others;
using TinyServer.TCPServer.RequestHandler.DLP.Model;
using TinyServer.TCPServer.RequestHandler.DLP.PO;
using Xunit;

namespace TinyServer.Tests
{
    /// <summary>
    /// Tests in the server collection run one at a time, since they share the same database and
    /// server.
    /// </summary>
    [Collection("server")]
    public class ApprovalTests
    {
        /// <summary>
        /// Builds a step named stepN whose processors are the given admin ids.
        /// </summary>
        private static ApprovalLink Link(int index, int type, int person, params string[] processors)
        {
            ApprovalLink link = new ApprovalLink { index = index, name = "step" + index, type = type, person = person };
            link.processor.AddRange(processors);
            return link;
        }

        private static string Chain(params ApprovalLink[] links)
        {
            return ProcessApprovalModel.ConvertObjToXml(links.ToList()).InnerXml;
        }

        private static void StoreApplication(string guid, string uid, string chain)
        {
            // Stored with state 2. The tests below expect it to stay 2 while votes are outstanding
            // and end at 1 when every step passes or at 0 when rejected.
            Server.Sql("INSERT INTO tbl_des_deapp(guid, uid, reason, time, count, state, process) VALUES (@p0, @p1, 'report', NOW(), 1, 2, @p2)", guid, uid, chain);
        }

        private static int AdminMark(string id)
        {
            return (int)Server.Scalar("SELECT mark FROM tbl_admin WHERE id=@p0", id);
        }

        [Fact]
        public void TheUsersDefaultPolicyLeadsToTheStoredChainOrElseTheDefaultAdministrator()
        {
            // A stored chain whose first step has one processor and whose second step has three.
            Server.Sql("INSERT INTO tbl_des_approvalprocess VALUES ('proc1', 'two steps', @p0)", Chain(Link(1, 0, 1, "x1"), Link(2, 1, 2, "y1", "y2", "y3")));
            // The parameters name two processes; only proc1, the first, is expected back.
            string para = Convert.ToBase64String(Encoding.UTF8.GetBytes("<dlp><normal><decrypt process=\"proc1;proc2\"/></normal></dlp>"));
            Server.Sql("INSERT INTO tbl_des_basicpara VALUES ('bp1', NOW(), @p0, 1)", para);
            Server.Sql("INSERT INTO tbl_policy VALUES ('dlp-user', 0, 'bp1', NOW())");

            ApprovalProcess process = ProcessApprovalModel.GetDLPUserApprovalProcess("dlp-user");
            Assert.Equal(("proc1", "two steps"), (process.guid, process.name));
            Assert.Equal(new[] { "x1", "y1;y2;y3" }, process.lstLinks.Select(l => string.Join(";", l.processor)));

            // A user without a policy gets a one-step chain with a single processor.
            ApprovalLink fallback = Assert.Single(ProcessApprovalModel.GetDLPUserApprovalProcess("dlp-nopolicy").lstLinks);
            Assert.Equal(("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF", ApprovalLink.LINK_TYPE_SINGLE), (Assert.Single(fallback.processor), fallback.type));
        }

        [Fact]
        public void VotesPassTheStepsInTurnNotifyTheirProcessorsAndFinallyTheTerminal()
        {
            Server.Sql("INSERT INTO tbl_admin(id, name) VALUES ('a1', 'a1'), ('a2', 'a2'), ('b1', 'b1'), ('b2', 'b2'), ('b3', 'b3')");
            using (UdpClient udp = new UdpClient(0))
            {
                // The heartbeat creates the terminal's session, which the final vote has to find.
                Server.HeartBeat(udp, "<HB uid=\"dlp-term\"/>");
            }
            StoreApplication("app1", "dlp-term", Chain(Link(1, ApprovalLink.LINK_TYPE_SINGLE, 2, "a1", "a2"), Link(2, ApprovalLink.LINK_TYPE_MULTI, 2, "b1", "b2", "b3")));

            ProcessApprovalModel.HandleDecryptionApplication("app1", 1, new ApprovalResult { processor = "a1", result = 1 });
            // After one of the two step-1 votes, a2 keeps mark 2, the application stays at state
            // 2, and b1 is not yet marked.
            Assert.Equal((2, 2, 0), (AdminMark("a2"), DLPDao.GetDecryptionApplication("app1").state, AdminMark("b1")));

            ProcessApprovalModel.HandleDecryptionApplication("app1", 1, new ApprovalResult { processor = "a2", result = 1 });
            // The second vote passes step 1 and marks step 2's processors, b3 included.
            Assert.Equal((2, ApprovalLink.LINK_STATE_PASS), (AdminMark("b3"), DLPDao.GetDecryptionApplication("app1").lstLinks[0].result));

            ProcessApprovalModel.HandleDecryptionApplication("app1", 2, new ApprovalResult { processor = "b1", result = 1, reason = "ok" });
            // One of the two votes step 2 needs leaves the terminal's mark at 0.
            Assert.Equal(0, ClientSessionPool.GetInstance().GetSession("dlp-term").GetMark());
            ProcessApprovalModel.HandleDecryptionApplication("app1", 2, new ApprovalResult { processor = "b2", result = 1 });
            DeApp app = DLPDao.GetDecryptionApplication("app1");
            // The second vote completes the chain: state 1, and the first vote's reason is kept.
            Assert.Equal((1, 1, "ok"), (app.state, app.lstLinks[1].result, app.lstLinks[1].approval_result[0].reason));
            Assert.Equal(ClientSession.MARK_DECRYPT, ClientSessionPool.GetInstance().GetSession("dlp-term").GetMark());
            // The mark is stored in tbl_client_session as well as in memory.
            Assert.Equal(ClientSession.MARK_DECRYPT, Server.Scalar("SELECT mark FROM tbl_client_session WHERE uid='dlp-term'"));
        }

        [Fact]
        public void OneRejectFailsASingleStepAndTooManyFailAMultiStep()
        {
            StoreApplication("app2", "dlp-term2", Chain(Link(1, ApprovalLink.LINK_TYPE_SINGLE, 2, "c1", "c2")));
            // In a single step, one rejection fails the application at once.
            ProcessApprovalModel.HandleDecryptionApplication("app2", 1, new ApprovalResult { processor = "c1", result = 0 });
            Assert.Equal(0, DLPDao.GetDecryptionApplication("app2").state);

            StoreApplication("app3", "dlp-term2", Chain(Link(1, ApprovalLink.LINK_TYPE_MULTI, 2, "c1", "c2", "c3")));
            ProcessApprovalModel.HandleDecryptionApplication("app3", 1, new ApprovalResult { processor = "c1", result = 0 });
            // With 2 of 3 votes needed, one rejection still leaves 2 possible, so the application
            // stays at state 2. The second rejection leaves only 1 possible and fails it.
            Assert.Equal(2, DLPDao.GetDecryptionApplication("app3").state);
            ProcessApprovalModel.HandleDecryptionApplication("app3", 1, new ApprovalResult { processor = "c2", result = 0 });
            Assert.Equal(0, DLPDao.GetDecryptionApplication("app3").state);
        }

        [Fact]
        public void FilterDeAppsShowsApplicationsToTheirProcessorsAndDefaultChainsToSuperAdministrators()
        {
            Server.Sql("INSERT INTO tbl_admin(id, name, super_admin) VALUES ('f-proc', 'p', 0), ('f-other', 'o', 0), ('f-super', 's', 1)");
            StoreApplication("app-own", "dlp-term3", Chain(Link(1, 0, 1, "f-proc")));
            // The second application carries the fallback chain of a user without a policy.
            StoreApplication("app-default", "dlp-term3", Chain(ProcessApprovalModel.GetDLPUserApprovalProcess("dlp-nopolicy").lstLinks.ToArray()));
            List<DeApp> apps = new List<DeApp> { DLPDao.GetDecryptionApplication("app-own"), DLPDao.GetDecryptionApplication("app-default") };

            // Only a listed processor sees its application; other and unknown ids see none.
            Assert.Equal(new[] { "app-own" }, ProcessApprovalModel.FilterDeApps("f-proc", apps).Select(a => a.guid));
            Assert.Empty(ProcessApprovalModel.FilterDeApps("f-other", apps));
            Assert.Empty(ProcessApprovalModel.FilterDeApps("nobody", apps));
            // A super administrator sees the fallback chain, not another processor's application.
            Assert.Equal(new[] { "app-default" }, ProcessApprovalModel.FilterDeApps("f-super", apps).Select(a => a.guid));
        }

        [Fact]
        public void AChainSurvivesConversionToXmlAndBack()
        {
            ApprovalLink voted = Link(2, ApprovalLink.LINK_TYPE_MULTI, 2, "v1", "v2");
            voted.result = 0;
            voted.approval_result.Add(new ApprovalResult { processor = "v1", result = 0, reason = "no" });
            // Round trip through XML for a step without votes and a step with a recorded vote.
            List<ApprovalLink> links = ProcessApprovalModel.ConvertXmlToObj(Chain(Link(1, 0, 1, "u1"), voted));

            // The step without votes reads back with result 2 and one entry per processor with an
            // empty reason. The voted step keeps result 0 and its vote.
            Assert.Equal(new[] { "1 step1 0 1 2 u1 u1:2:", "2 step2 1 2 0 v1;v2 v1:0:no" }, links.Select(l => string.Join(" ", l.index, l.name, l.type, l.person, l.result, string.Join(";", l.processor), string.Join(",", l.approval_result.Select(r => r.processor + ":" + r.result + ":" + r.reason)))));
        }
    }
}
