/*
 * UDP receive state with a static socket shared by every instance, a client endpoint that can be
 * reassigned, and a 1024-byte buffer.
 */
using System.Net.Sockets;
using System.Net;

namespace TinyServer.UDPServer.HeartBeat
{
    public class UDPState
    {
        public static Socket sock = null;
        public IPEndPoint client;
        public readonly byte[] buffer = new byte[1024];

        public UDPState(IPEndPoint client)
        {
            this.client = client;
        }
    }
}
