/*
 * Declares plain classes of public fields with no methods, used only as data holders; dates and
 * times are kept as strings, so no format is checked here.
 */
using TinyServer.Common;
using TinyServer.PO.DLP;
using System.Collections.Generic;

namespace TinyServer.TCPServer.RequestHandler.DLP.PO
{
    public class DESTasksProcess
    {
        public string guid;
        public string uid;
        public string begin_time;
        public string end_time;
        public int state;
    }

    /// <summary>
    /// 申请文件信息结构体
    /// </summary>
    class DeAppFile
    {
        public string guid;
        public string id;
        public string file;
        /// <summary>
        /// An int, so sizes above int.MaxValue cannot be held, unlike the long size of
        /// DESBackupFile.
        /// </summary>
        public int size;
    }

    /// <summary>
    /// 申请解密的信息
    /// </summary>
    class DeApp
    {
        //the finished states; 2 is in progress
        public const int STATE_NOT_APPROVAL = 0;
        public const int STATE_WAIT_APPROVAL = 1;

        public string uid;
        public string guid;
        public string reason;
        public string time;
        public int count;
        /// <summary>
        /// Each new instance starts at state 2, matching neither constant above.
        /// </summary>
        public int state=2;
        /// <summary>
        /// Created empty so files can be added at once, whereas lstLinks starts null; count is a
        /// separate field and nothing here keeps it equal to this list's length.
        /// </summary>
        public List<DeAppFile> lstFiles=new List<DeAppFile>();

        /// <summary>
        /// 审批链
        /// </summary>
        public List<ApprovalLink> lstLinks;
    }

    class DESBackupFile
    {
        public string uid;
        public string uri;
        public string raw_path;
        public string creation;
        public string last_write;
        public string last_access;
        public long size;
    }

    class DESBasicPara
    {
        public string guid;
        public string time;
        public string para;
        public bool valid;
    }

    class DESSoft
    {
        public string guid;
        public string appGuids;
    }

    class DiskCryptTask
    {
        public string guid;
        public int type;
        public string include_file;
        public string exclusion_path;
        public string additional;
        public string date;
    }

    public class CaptureRecord
    {
        public string uid;
        public string date;
        public string file;
    }
}
