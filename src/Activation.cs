using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using TinyServer.PO;

namespace TinyServer
{
    /// <summary>
    /// The server's licence state. The key check is the maker's and is not part of this program:
    /// stubs/LicenceCheck.cs stands in for it, and stubs/UKey.cs for the licence dongle.
    /// </summary>
    class Activation
    {
        static readonly Activation instance = new Activation();

        public static Activation GetInstance()
        {
            return instance;
        }

        public readonly ActivationState state;

        private Activation()
        {
            string code;
            bool hasUkey;
            GetEncodeMachineCode(out code, out hasUkey);
            state = LicenceCheck.Verify(code) ? ActivationState.Activated : ActivationState.Trial;
        }

        /// <summary>
        /// 机器码：主机名与网卡地址的摘要，每次相同
        /// </summary>
        public void GetEncodeMachineCode(out string code, out bool hasUkey)
        {
            string identity = Dns.GetHostName() + string.Join(";", NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a));
            code = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)));
            hasUkey = UKey.Find();
        }
    }
}
