/*
 * Defines alarm read states and alarm levels; the levels take the values 0, 2 and 4.
 */
using TinyServer.Util;

namespace TinyServer.Service.Alarm.PO
{
    public enum AlarmState
    {
        Unread,
        Readed,
    }
    public enum AlarmLevel
    {
        Info,
        Warning = 2,
        Critical = 4,
    }
}
