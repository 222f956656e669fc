/*
 * One application-run record parsed from a request and saved by OSDao.SaveAPPLogs.
 */
using TinyServer.Util;

namespace TinyServer.TCPServer.RequestHandler.OS.PO
{
    class APPLog
    {
        public string uid;
        public string sha256;
        public string file;
        public string time;
        public int pid;
        public string start_time;
        public string exit_time;
    }
}
