/*
 * Log severities numbered 1 to 3, with ERROR as the highest.
 */
namespace TinyServer.Util
{
    public enum LOG_LEVEL
    {
        INFO = 1,
        WARNING = 2,
        ERROR = 3,
    }
}
