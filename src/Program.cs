using System;
using System.Threading;
using TinyServer.Service.Others;
using TinyServer.TCPServer;
using TinyServer.UDPServer.HeartBeat;
using TinyServer.Util;

namespace TinyServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            ServerProfile.Load();
            Start();
            Console.WriteLine("TinyServer: TCP port {0}, UDP port {1}", ServerProfile.TCPPort, ServerProfile.UDPPort);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Loads the client sessions, then starts the heartbeat receiver and the TCP listener on
        /// ServerProfile's ports.
        /// </summary>
        public static void Start()
        {
            ClientSessionPool.GetInstance().Load();
            HeartBeatServer.Start(ServerProfile.UDPPort);
            RequestServer.Start(ServerProfile.TCPPort);
        }
    }
}
