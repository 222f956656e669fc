/*
 * One power event from a request, stamped with the sender's uid.
 */
using TinyServer.Util;

namespace TinyServer.TCPServer.RequestHandler.OS.PO
{
    class PowerEvent
    {
        public string uid;
        public int id;
        public string time;
        public string additional;
    }
}
