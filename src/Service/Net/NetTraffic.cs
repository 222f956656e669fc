using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyServer.Service.Net
{
    /// <summary>
    /// The bytes the server sends and receives over TCP and UDP, summed over the last five seconds.
    /// </summary>
    class NetTraffic
    {
        static readonly NetTraffic instance = new NetTraffic();

        public static NetTraffic GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Each entry pairs the time of adding with a packet size, queued in the order added.
        /// </summary>
        private readonly Queue<KeyValuePair<DateTime, int>> sendPackets = new Queue<KeyValuePair<DateTime, int>>();
        private readonly Queue<KeyValuePair<DateTime, int>> recvPackets = new Queue<KeyValuePair<DateTime, int>>();

        private NetTraffic()
        {
        }

        public void AddSendPacketSize(int size)
        {
            Add(sendPackets, size);
        }

        public void AddRecvPacketSize(int size)
        {
            Add(recvPackets, size);
        }

        public int GetSendPacketSizeIn5Sec()
        {
            return Sum(sendPackets);
        }

        public int GetRecvPacketSizeIn5Sec()
        {
            return Sum(recvPackets);
        }

        private static void Add(Queue<KeyValuePair<DateTime, int>> packets, int size)
        {
            lock (packets)
            {
                packets.Enqueue(new KeyValuePair<DateTime, int>(DateTime.Now, size));
            }
            // Pruning on every add keeps the queue to about five seconds of entries even when
            // nobody reads the sum.
            Sum(packets);
        }

        /// <summary>
        /// Drops what is older than five seconds and sums the rest.
        /// </summary>
        private static int Sum(Queue<KeyValuePair<DateTime, int>> packets)
        {
            lock (packets)
            {
                DateTime from = DateTime.Now.AddSeconds(-5);
                // Entries are queued in time order, so stopping at the first recent one drops
                // every stale one. Example: at t=10 s an entry from t=4 s goes and one from t=6 s
                // stays.
                while (packets.Count > 0 && packets.Peek().Key < from)
                {
                    packets.Dequeue();
                }
                return packets.Sum(p => p.Value);
            }
        }
    }
}
