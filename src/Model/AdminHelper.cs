/*
 * Changes one bit of an administrator's stored permission mark. It reads the current mark through
 * AdminDao, alters the bit and writes it back, and after a successful write it pushes the new mark
 * to the online console session.
 */
using TinyServer.Service.Others;
using TinyServer.Dao;

namespace TinyServer.Model
{
    static class AdminHelper
    {
        /// <summary>
        /// 保存管理员权限位
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        private static bool SetAdminMark(string uid, int mark)
        {
            bool ret = AdminDao.SetAdminMark(uid, mark);
            if (ret)
            {
                //更新在线管理员mark
                ConsoleSessionPool.GetInstance().SetSessionMark(uid, mark);
            }
            return ret;
        }

        /// <summary>
        /// 修改管理员权限
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static bool UpdateAdminMark(string uid, int bit)
        {
            int mark = 0;
            bool ret = AdminDao.GetAdminMark(uid, ref mark);
            if (ret)
            {
                // Sets the bit with OR; e.g. mark 5 (binary 101) with bit 1 becomes 7.
                mark |= (1 << bit);
                ret = SetAdminMark(uid, mark);
            }
            return ret;
        }

        /// <summary>
        /// 修改管理员权限 将第bit位置0
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static bool ResetAdminMark(string uid, int bit)
        {
            int mark = 0;
            bool ret = AdminDao.GetAdminMark(uid, ref mark);
            // Writes only when the bit is set, and returns true without touching the database if
            // it is already clear. Here the bit is known to be 1, so XOR clears it: 7 with bit 1
            // becomes 5.
            if (ret && ((mark & (1 << bit)) != 0))
            {
                mark ^= (1 << bit);
                ret = SetAdminMark(uid, mark);
            }
            return ret;
        }
    }
}
