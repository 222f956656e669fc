using System;

namespace TinyServer.Service
{
    enum DataType
    {
        WebMon, IMMon, MailMon, FileMon, PrintMon, SoftLog, LeakTrack, CaptureRecord, SmartSnap
    }

    /// <summary>
    /// Inside this namespace, plain ValueType means this enum, not System.ValueType.
    /// </summary>
    enum ValueType
    {
        Null, Empty, NullOrEmpty, Negative, Zero
    }
}
