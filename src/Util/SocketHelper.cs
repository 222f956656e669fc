/*
 * Builds binary packet headers by marshalling a COMMAND struct into a byte array, and sets TCP
 * keep-alive timing on a socket through an IOControl call.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace TinyServer.Util
{
    public static class SocketHelper
    {
        static public byte[] BuildPacketHeader(Int16 cmd, UInt32 len)
        {
            Common.PO.COMMAND cmdHeader = new Common.PO.COMMAND { version = 0, command = cmd, dataLen = len };
            // Marshal.SizeOf gives the unmanaged size, so the bytes follow the struct's marshalled
            // layout. The struct is written to a temporary unmanaged block, copied out and then
            // freed.
            int size = Marshal.SizeOf(cmdHeader);
            byte[] buffer = new byte[size];
            IntPtr pStr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(cmdHeader, pStr, true);
            Marshal.Copy(pStr, buffer, 0, size);
            Marshal.FreeHGlobal(pStr);

            return buffer;
        }

        // struct tcp_keepalive {
        //  u_long onoff;
        //  u_long keepalivetime;
        //  u_long keepaliveinterval;
        // };
        static public void SetTcpKeepAlive(Socket socket, uint keepaliveTime, uint keepaliveInterval)
        {
            uint dummy = 0;
            // These are three 4-byte unsigned fields in the tcp_keepalive order shown above:
            // on/off set to 1, then keepaliveTime, then keepaliveInterval, each in the machine's
            // byte order.
            byte[] keepAlive = new byte[Marshal.SizeOf(dummy) * 3];

            Buffer.BlockCopy(BitConverter.GetBytes((uint)1), 0, keepAlive, 0, Marshal.SizeOf(dummy));
            Buffer.BlockCopy(BitConverter.GetBytes(keepaliveTime), 0, keepAlive, Marshal.SizeOf(dummy), Marshal.SizeOf(dummy));
            Buffer.BlockCopy(BitConverter.GetBytes(keepaliveInterval), 0, keepAlive, Marshal.SizeOf(dummy) * 2, Marshal.SizeOf(dummy));

            socket.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
        }
    }
}
