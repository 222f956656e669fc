/*
 * Appends lines to daily log files in a log folder next to the running executable. Each line is
 * tagged with a timestamp and the managed thread ID. The mark and exception overloads only build a
 * message string and pass it to Log(level, string), which also sends the text to an attached
 * debugger. AccessLog writes to a separate access subfolder. Errors raised while writing are
 * caught and dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TinyServer.Util
{
    // 日志记录
    public static class Logger
    {
        public static void Log(LOG_LEVEL level, string mark, string log)
        {
            // A null mark becomes empty, so the content then starts with "!"; for example, mark
            // "A" and log "x" give "A!x".
            if (mark == null)
            {
                mark = "";
            }

            string content = mark + "!" + log;
            Log(level, content);
        }

        public static void Log(LOG_LEVEL level, Exception ex, string log)
        {
            // The message, stack trace and caller text are joined by CRLF, so one entry spans
            // several lines in the file.
            string content = "ExceptionMessage:" + ex.Message + "\r\n" + "ExceptionStackTrace:" + ex.StackTrace + "\r\n" + "Content:" + log;
            Log(level, content);
        }

        // 用户访问路径日志，便于统计
        public static void AccessLog(string log)
        {
            try
            {
                string content = string.Format("[{0}][TID:{1}]{2}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Thread.CurrentThread.ManagedThreadId,
                    log);

                string exeFile = Process.GetCurrentProcess().MainModule.FileName;

                string dir = Path.GetDirectoryName(exeFile) + "\\log\\access";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // The file opens in append mode and is named yyyy-MM-dd.log, so there is one file
                // per local day, reopened and closed on every call.
                using (StreamWriter sw = new StreamWriter(string.Format("{0}\\{1}.log", dir, DateTime.Now.ToString("yyyy-MM-dd")), true))
                {
                    sw.WriteLine(content);
                }
            }
            catch
            {
            }
        }

        public static void Log(LOG_LEVEL level, string log)
        {
            try
            {
                string content = string.Format("[{0}][TID:{1}][LEV:{2}]{3}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    Thread.CurrentThread.ManagedThreadId,
                    level,
                    log);

                // Debugger.Log has no effect without an attached debugger, and no newline is added
                // here.
                Debugger.Log(0, null, content);

                string exeFile = Process.GetCurrentProcess().MainModule.FileName;
                string exeName = Path.GetFileName(exeFile);

                string dir = Path.GetDirectoryName(exeFile) + "\\log";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // The name joins the executable's file name and the date, for example
                // app.exe_yyyy-MM-dd.log.
                using (StreamWriter sw = new StreamWriter(string.Format("{0}\\{1}_{2}.log", dir, exeName, DateTime.Now.ToString("yyyy-MM-dd")), true))
                {
                    sw.WriteLine(content);
                }
            }
            catch
            {
            }
        }
    }
}
