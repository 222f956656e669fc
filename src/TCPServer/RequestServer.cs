using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ServerCore.PO;
using TinyServer.Common.PO;
using TinyServer.Service.Net;
using TinyServer.TCPServer.RequestHandler.Common;
using TinyServer.TCPServer.RequestHandler.Net;
using TinyServer.TCPServer.RequestHandler.Organization;
using TinyServer.TCPServer.RequestHandler.OS;
using TinyServer.TCPServer.RequestHandler.Policy;
using TinyServer.TCPServer.RequestHandler.Web;
using TinyServer.Util;

namespace TinyServer.TCPServer
{
    /// <summary>
    /// Serves the terminals' TCP requests: a COMMAND header and dataLen bytes of body in, the same
    /// back, until the terminal closes the connection.
    /// </summary>
    static class RequestServer
    {
        /// <summary>
        /// Keys are the COMMAND.command values the terminals send. An unknown value throws on
        /// lookup and is answered with TS_ERROR_EXCEPTION.
        /// </summary>
        static readonly Dictionary<short, Func<RequestInfo, ResponseInfo>> handlers = new Dictionary<short, Func<RequestInfo, ResponseInfo>>
        {
            { 1, ServInfoHandler.GetAuthInfo },
            { 2, ServInfoHandler.GetGlobalState },
            { 3, ServInfoHandler.GetKey },
            { 4, ServInfoHandler.GetMachineCode },
            { 5, ServInfoHandler.GetServerTime },
            { 6, ServInfoHandler.GetServerVersion },
            { 7, NetHandler.GetWebBanList },
            { 8, NetHandler.GetTOPNetTraffic },
            { 9, NetHandler.GetUserNetTraffic },
            { 10, NetHandler.GlobalTraffic },
            { 11, NetHandler.PushForwardCMD },
            { 12, OSHandler.GetAppBanList },
            { 13, OSHandler.GetGPolicyInfo },
            { 14, OSHandler.GetDevConInfo },
            { 15, OSHandler.GetRegUSBInfo },
            { 16, OSHandler.ACKPowerMark },
            { 17, OSHandler.GetROUDInfo },
            { 18, OSHandler.PowerEventRecordHandler },
            { 19, OSHandler.APPLogHandler },
            { 20, OrganizationHandler.GetOrganizationAndTerminals },
            { 21, PolicyHandler.GetPolicies },
            { 22, PolicyHandler.GetPolicyDetail },
            { 23, WebHandler.SetWebClassHandler },
            { 24, WebHandler.WebClassHandler },
        };

        public static void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            // Accepting runs on its own background thread, so Start returns at once and the thread
            // does not keep the process alive.
            new Thread(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    // Keep-alive is set only on Windows; elsewhere the socket keeps the system
                    // defaults.
                    if (OperatingSystem.IsWindows())
                    {
                        SocketHelper.SetTcpKeepAlive(client, 60000, 5000);
                    }
                    // One background thread per connection, ending when the terminal closes or the
                    // stream fails.
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(Socket client)
        {
            // The stream owns the socket, so disposing it also closes the connection.
            using (NetworkStream stream = new NetworkStream(client, true))
            {
                try
                {
                    int headerSize = Marshal.SizeOf(typeof(COMMAND));
                    byte[] header = new byte[headerSize];
                    // The loop ends when the terminal closes, including in the middle of a header,
                    // since a short read returns fewer bytes instead of throwing.
                    while (stream.ReadAtLeast(header, headerSize, false) == headerSize)
                    {
                        // The buffer is pinned only while the struct is copied out of it.
                        GCHandle handle = GCHandle.Alloc(header, GCHandleType.Pinned);
                        COMMAND cmd = Marshal.PtrToStructure<COMMAND>(handle.AddrOfPinnedObject());
                        handle.Free();
                        // Blocks until dataLen bytes have arrived. A close before that throws and
                        // ends the connection.
                        byte[] body = new byte[cmd.dataLen];
                        stream.ReadExactly(body);
                        // Counted as header plus body.
                        NetTraffic.GetInstance().AddRecvPacketSize(headerSize + body.Length);

                        ResponseInfo resp;
                        try
                        {
                            // A handler exception, or an unknown command, becomes an error
                            // response, so the connection stays open.
                            resp = handlers[cmd.command](new RequestInfo { uid = cmd.uid, stream = new MemoryStream(body) });
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(LOG_LEVEL.ERROR, ex, "command " + cmd.command);
                            resp = new ResponseInfo { error = TSError.TS_ERROR_EXCEPTION };
                        }
                        // A null response stream sends a header with length 0 and no body.
                        MemoryStream data = new MemoryStream();
                        if (resp.stream != null)
                        {
                            resp.stream.CopyTo(data);
                            resp.stream.Dispose();
                        }
                        // The header carries the error code and body length; a 12-byte body sends
                        // length 12, then those 12 bytes.
                        stream.Write(SocketHelper.BuildPacketHeader((short)resp.error, (uint)data.Length));
                        stream.Write(data.ToArray());
                        // Counted with the same header size as the request.
                        NetTraffic.GetInstance().AddSendPacketSize(headerSize + (int)data.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
