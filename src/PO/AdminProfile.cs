namespace TinyServer.PO
{
    /// <summary>
    /// 管理员信息
    /// </summary>
    public class AdminProfile
    {
        /// <summary>
        /// All fields stay null or false until loaded from tbl_admin.
        /// </summary>
        public string ID = null;//ID
        public string AdminName = null;//名称
        public bool SuperAdmin = false;//超级管理员
    }
}
