/*
 * Plain record of public fields; guid starts empty rather than null, other strings start null.
 */
namespace TinyServer.TCPServer.RequestHandler.DLP.PO
{
    class LeakRecord
    {
        public string uid;
        public string date;
        public string file;
        public long size;
        public string process;
        public string des;
        public string guid = string.Empty;
        public int rank;
        public int type;
    }
}
