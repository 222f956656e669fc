/*
 * Two public integer fields, both initialized to -1 rather than zero.
 */
namespace TinyServer.Service
{
    public class ClientData
    {
        public int pwrMonitor = -1;

        public int pwrSleep = -1;
    }
}
