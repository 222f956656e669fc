using System.Collections.Generic;

namespace TinyServer.PO.DLP
{
    /// <summary>
    /// One approver's decision; defaults to result 2 (authorized) when not set otherwise.
    /// </summary>
    internal class ApprovalResult
    {
        public string processor = "";   //审批人
        public int result = 2;   //0 未决策，1 未授权，2 已授权
        public string reason = "";  //说明
    }

    /// <summary>
    /// One step of an approval chain, holding who may approve and what each decided.
    /// </summary>
    internal class ApprovalLink
    {
        public const int LINK_TYPE_SINGLE = 0;  //every vote must pass
        public const int LINK_TYPE_MULTI = 1;   //person votes must pass
        public const int LINK_STATE_PASS = 1;   //a step or vote: 0 rejected, 1 passed, 2 pending

        public int index;   //所在节点index
        public string name;
        public int type;    //0 个人，1 部门，2 领导

        /// <summary>
        /// Approver count kept alongside the processor list; the shown code does not tie the two
        /// together.
        /// </summary>
        public int person;  //审批人数
        public List<string> processor = new List<string>(); //审批人列表
        /// <summary>
        /// Defaults to 2, so a link reads as authorized unless a decision overwrites it.
        /// </summary>
        public int result = 2;   //0 未决策，1 未授权，2 已授权
        public List<ApprovalResult> approval_result = new List<ApprovalResult>();   //审批结果
    }

    /// <summary>
    /// Approval workflow definition with optional count and size ranges for terminal policy.
    /// </summary>
    internal class ApprovalProcess
    {
        public string guid;
        public string name;

        //终端策略
        public bool count_on;
        /// <summary>
        /// Count range bounds; only meaningful when count_on is true.
        /// </summary>
        public int count_start;
        public int count_end;

        public bool size_on;
        /// <summary>
        /// Size range bounds; only meaningful when size_on is true.
        /// </summary>
        public int size_start;
        public int size_end;

        public List<ApprovalLink> lstLinks = new List<ApprovalLink>();
        public List<string> lstPath = new List<string>();
    }
}
