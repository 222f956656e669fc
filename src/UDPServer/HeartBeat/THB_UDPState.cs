/*
 * Per-client UDP receive state: a socket shared by all instances through a static field, the
 * sender's endpoint and a 1024-byte buffer.
 */
using System.Net.Sockets;
using System.Net;

namespace TinyServer.UDPServer.HeartBeat
{
    public class THB_UDPState
    {
        public static Socket sock = null;
        public readonly IPEndPoint client;
        public readonly byte[] buffer = new byte[1024];

        public THB_UDPState(IPEndPoint client)
        {
            this.client = client;
        }
    }
}
