using System.Collections.Generic;
using System.IO;
using TinyServer.Dao;
using TinyServer.Model;
using TinyServer.PO;
using TinyServer.Service.Others;
using TinyServer.Util;
using Xunit;

namespace TinyServer.Tests
{
    [Collection("server")]
    public class TerminalTests
    {
        [Fact]
        public void InsertComputerStoresANewTerminalUnlicensedAndKeepsTheMarkOfAKnownOne()
        {
            Assert.True(TerminalDao.InsertComputer(new Terminal { cpu = "i5", pcName = "pc1", pcMark = 5 }, "term1"));
            Terminal stored = TerminalDao.GetTerminal("term1");
            // The pcMark of 5 is ignored, so a new terminal is stored with mark 0.
            Assert.Equal((0, "i5"), (stored.pcMark, stored.cpu));

            Assert.True(TerminalDao.UpdateMark("term1", 3));
            // Inserting a known uid again updates cpu but keeps the mark 3 set by UpdateMark.
            Assert.True(TerminalDao.InsertComputer(new Terminal { cpu = "i7", pcName = "pc1", pcMark = 5 }, "term1"));
            stored = TerminalDao.GetTerminal("term1");
            Assert.Equal((3, "i7"), (stored.pcMark, stored.cpu));
            Assert.Contains(TerminalDao.GetAllTerminals(), t => t.uid == "term1" && t.pcMark == 3);
        }

        [Fact]
        public void SetUserNameAddsOrUpdatesAndDeleteTerminalRemoves()
        {
            Assert.Null(TerminalDao.GetTerminal("term2"));
            // SetUserName inserts a missing terminal and updates an existing one.
            Assert.True(TerminalDao.SetUserName("term2", "ann"));
            Assert.True(TerminalDao.SetUserName("term2", "bob"));
            Assert.Equal("bob", TerminalDao.GetTerminal("term2").userName);
            Assert.True(TerminalDao.DeleteTerminal("term2"));
            Assert.Null(TerminalDao.GetTerminal("term2"));
        }

        [Fact]
        public void DeleteNISComputerDataRemovesOnlyThatUidsRowsAndFiles()
        {
            // del2 gets the same rows and files as del1 so the test can check that only del1's are
            // removed.
            foreach (string uid in new[] { "del1", "del2" })
            {
                Server.Sql("INSERT INTO tbl_webrecord(uid) VALUES (@p0)", uid);
                Server.Sql("INSERT INTO tbl_stat_traffic(uid) VALUES (@p0)", uid);
                File.WriteAllText(string.Format("{0}\\static\\data\\im\\{1}.db", ServerProfile.TSData, uid), "");
                Directory.CreateDirectory(string.Format("{0}\\static\\data\\mails\\{1}", ServerProfile.TSData, uid));
            }
            // The assertions follow immediately, so all deletions must be finished when this call
            // returns.
            TerminalDao.DeleteNISComputerDataThread(new List<string> { "del1" });
            Assert.Equal(new object[] { "del2" }, Server.Column("SELECT uid FROM tbl_webrecord WHERE uid LIKE 'del%'"));
            // This query has no uid filter, so no other test in the collection may put rows into
            // tbl_stat_traffic.
            Assert.Equal(new object[] { "del2" }, Server.Column("SELECT uid FROM tbl_stat_traffic"));
            Assert.False(File.Exists(string.Format("{0}\\static\\data\\im\\del1.db", ServerProfile.TSData)));
            Assert.False(Directory.Exists(string.Format("{0}\\static\\data\\mails\\del1", ServerProfile.TSData)));
            Assert.True(Directory.Exists(string.Format("{0}\\static\\data\\mails\\del2", ServerProfile.TSData)));
        }

        [Fact]
        public void AdminMarkBitsAreSetAndClearedInTheTableAndTheConsole()
        {
            Server.Sql("INSERT INTO tbl_admin(id, name, mark) VALUES ('adm-bits', 'ann', 1)");
            // Starting from mark 1, setting BIT_DEAPP gives 3, and clearing BIT_NEWMESSAGE below
            // gives 2. Both the table and the console pool must change.
            Assert.True(AdminHelper.UpdateAdminMark("adm-bits", AdminMask.BIT_DEAPP));
            Assert.Equal(3, Server.Scalar("SELECT mark FROM tbl_admin WHERE id='adm-bits'"));
            Assert.Equal(3, ConsoleSessionPool.GetInstance().htMarks["adm-bits"]);
            Assert.True(AdminHelper.ResetAdminMark("adm-bits", AdminMask.BIT_NEWMESSAGE));
            Assert.Equal(2, Server.Scalar("SELECT mark FROM tbl_admin WHERE id='adm-bits'"));
            Assert.Equal(2, ConsoleSessionPool.GetInstance().htMarks["adm-bits"]);
            // An admin id with no row returns false.
            Assert.False(AdminHelper.UpdateAdminMark("nobody", AdminMask.BIT_DEAPP));
        }
    }
}
