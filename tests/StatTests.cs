using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TinyServer.Bean;
using TinyServer.Service;
using TinyServer.TCPServer.RequestHandler.Reportform;
using TinyServer.TCPServer.RequestHandler.Reportform.PO;
using TinyServer.Util;
using Xunit;

namespace TinyServer.Tests
{
    [Collection("server")]
    public class StatTests
    {
        [Fact]
        public void WebClassesSetOverTcpAreListed()
        {
            // Command 23 stores a web class, and command 24 lists all of them.
            Assert.Equal(0, Server.Request(23, "", "<WebClass domain=\"a.example\" related=\"1\" type=\"3\"/>").error);
            Assert.Equal(0, Server.Request(23, "", "<WebClass domain=\"b.example\" related=\"0\" type=\"5\"/>").error);
            IEnumerable<string> webs = Server.Xml(24).Elements().Select(e => e.Attribute("domain").Value + ":" + e.Attribute("type").Value + ":" + e.Attribute("related").Value);
            Assert.Contains("a.example:3:1", webs);
            Assert.Contains("b.example:5:0", webs);
        }

        [Fact]
        public void BasicStatCountsTodaysRowsPerUidAndCleanStartsOver()
        {
            // risky has related 0, work has related 1, and new.example is not classified.
            WebClassService.GetInstance().Set("risky.example", new WebInfo { domain = "risky.example", related = 0 });
            WebClassService.GetInstance().Set("work.example", new WebInfo { domain = "work.example", related = 1 });
            Server.Sql("INSERT INTO tbl_webrecord VALUES ('st1', 'risky.example', NOW()), ('st1', 'work.example', NOW()), ('st1', 'new.example', NOW()), ('st1', 'risky.example', NOW() - INTERVAL 1 DAY), ('st2', 'risky.example', NOW())");
            Server.Sql("INSERT INTO tbl_mail VALUES ('st1', NOW()), ('st1', NOW()), ('st2', NOW() - INTERVAL 1 DAY)");
            Server.Sql("INSERT INTO tbl_leaktrack VALUES ('st1', NOW(), 3), ('st1', NOW(), 2)");

            BasicStat stat = BasicStatService.GetInstance().Get("st1");
            // st1 has 3 web rows from today, since yesterday's row is excluded. Only risky counts
            // as risk, because new.example is unclassified and work has related 1. leakCount is 2
            // because it counts rows, not the sum 3 + 2.
            Assert.Equal((3, 1, 2, 1), (stat.webTotalCount, stat.webRiskCount, stat.mailCount, stat.leakCount));
            // st2's only mail row is from yesterday, so its mail count is 0.
            Assert.Equal((1, 1, 0), (BasicStatService.GetInstance().Get("st2").webRiskCount, BasicStatService.GetInstance().Get("st2").webTotalCount, BasicStatService.GetInstance().Get("st2").mailCount));

            BasicStatService.GetInstance().Clean();
            stat = BasicStatService.GetInstance().Get("st1");
            // After Clean, every count for st1 reads zero.
            Assert.Equal((0, 0, 0, 0), (stat.webTotalCount, stat.webRiskCount, stat.mailCount, stat.leakCount));
        }

        [Fact]
        public void UpdateIMCountInsertsThenAddsForTheSameDate()
        {
            // A date already stored adds to its count: 3 + 4 = 7. A new date is inserted as a new
            // row.
            ReportformDao.UpdateIMCount("im1", new List<IMCount> { new IMCount { date = "2026-12-01", count = 3 }, new IMCount { date = "2026-12-02", count = 1 } });
            ReportformDao.UpdateIMCount("im1", new List<IMCount> { new IMCount { date = "2026-12-01", count = 4 } });
            // IM counts are kept in a SQLite file under TSData, not in MySQL.
            using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source ={0}\\static\\data\\imstat.db", ServerProfile.TSData)))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select date || ':' || count from imcount where uid = 'im1' order by date", conn);
                List<string> counts = new List<string>();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        counts.Add(reader.GetString(0));
                    }
                }
                Assert.Equal(new[] { "2026-12-01:7", "2026-12-02:1" }, counts);
            }
        }

        [Fact]
        public void IMPoolListsTheAccountsOfEveryTerminal()
        {
            IMPool.GetInstance().UpdateQQ("qq1", new List<string> { "100", "200" });
            IMPool.GetInstance().UpdateQQ("qq2", new List<string> { "300" });
            // UpdateQQ replaces a terminal's list, so 100 and 200 are gone. The result is the
            // union across all terminals.
            IMPool.GetInstance().UpdateQQ("qq1", new List<string> { "400" });
            Assert.Equal(new[] { "300", "400" }, IMPool.GetInstance().GetCurrentOnlineQQ().OrderBy(q => q));
        }

        [Fact]
        public void LazyPushHandsOutTheLatestMessageOnce()
        {
            // Only the latest message is kept.
            LazyPush.GetInstance().SetMessage("lp1", "first");
            LazyPush.GetInstance().SetMessage("lp1", "second");
            Assert.Equal("second", LazyPush.GetInstance().GetMessage("lp1"));
            // GetMessage removes the message, so a second call returns null.
            Assert.Null(LazyPush.GetInstance().GetMessage("lp1"));
        }

        [Fact]
        public void LoggerAppendsToTheFilesBesideTheProgram()
        {
            string exeFile = Process.GetCurrentProcess().MainModule.FileName;
            string dir = Path.GetDirectoryName(exeFile);
            // A fresh GUID makes the logged line unique, so checking only the last line of each
            // file identifies it.
            string stamp = Guid.NewGuid().ToString();
            Logger.Log(LOG_LEVEL.WARNING, "test", stamp);
            Logger.AccessLog(stamp);
            // The program log is named after the executable and today's date, in a log folder
            // beside the running process. Access logs go to log\access.
            Assert.EndsWith("[LEV:WARNING]test!" + stamp, File.ReadLines(string.Format("{0}\\log\\{1}_{2}.log", dir, Path.GetFileName(exeFile), DateTime.Now.ToString("yyyy-MM-dd"))).Last());
            Assert.EndsWith("]" + stamp, File.ReadLines(string.Format("{0}\\log\\access\\{1}.log", dir, DateTime.Now.ToString("yyyy-MM-dd"))).Last());
        }

        [Fact]
        public void BuildPacketHeaderLaysOutTheFortyEightByteHeader()
        {
            byte[] header = SocketHelper.BuildPacketHeader(2, 258);
            Assert.Equal(48, header.Length);
            // 2 and 258 (0x0102) are written little-endian into bytes 2-3 and 4-7.
            Assert.Equal(new byte[] { 0, 0, 2, 0, 2, 1, 0, 0 }, header.Take(8));
            Assert.All(header.Skip(8), b => Assert.Equal(0, b));
        }

        [Fact]
        public void StringToIntFallsBackOnEmptyOrBadText()
        {
            // "99999999999" overflows an int and falls back to -1, but it fits in an Int64. A null
            // string falls back to 5.
            Assert.Equal((12, -1, -1, -1), (StringHelper.StringToInt("12", -1), StringHelper.StringToInt("", -1), StringHelper.StringToInt("1x", -1), StringHelper.StringToInt("99999999999", -1)));
            Assert.Equal((99999999999L, 5L), (StringHelper.StringToInt64("99999999999", 0), StringHelper.StringToInt64(null, 5)));
        }
    }
}
