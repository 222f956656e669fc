/*
 * Public integer fields with no behaviour; the mon fields and cleanRecord start at zero, while
 * cleanDay starts at 30.
 */
namespace TinyServer.Service
{
    public class ServerData
    {
        public int monCount;

        public int browseMon;

        public int imMon;

        public int softMon;

        public int fileMon;

        public int mailMon;

        public int printMon;

        public int screenMon;

        public int cleanRecord;

        public int cleanDay = 30;

        /// <summary>
        /// Each clean flag from here down starts at 1, unlike the zero-initialized fields above.
        /// </summary>
        public int cleanWebMon = 1;
        public int cleanIMMon = 1;
        public int cleanSoftMon = 1;
        public int cleanFileMon = 1;
        public int cleanMailMon = 1;
        public int cleanPrintMon = 1;
        public int cleanCaptureRecord = 1;
        public int cleanLeakTrack = 1;
        public int cleanSmartSnap = 1;
        public int cleanScreenRec = 1;

    }
}
