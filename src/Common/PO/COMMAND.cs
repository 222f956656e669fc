using System;
using System.Runtime.InteropServices;

namespace TinyServer.Common.PO
{
    /// <summary>
    /// The 48-byte header of every TCP request and response, followed by dataLen bytes of body.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct COMMAND
    {
        public Int16 version;
        public Int16 command;
        public UInt32 dataLen;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string uid;
    }
}
