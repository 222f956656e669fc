using System;
using System.Runtime.InteropServices;

namespace TinyServer.Util
{
    /// <summary>
    /// Serializable, so all fields are copied when it is serialized. Capacity is a uint.
    /// </summary>
    [Serializable]
    public struct HardDiskInfo
    {
        public string ModuleNumber;
        public string Firmware;
        public string SerialNumber;
        public uint Capacity;
    }

    /// <summary>
    /// Pack = 1 leaves no padding: 4 bytes, then a 4-byte uint, then 4 × 4 reserved, giving 24
    /// bytes. dwReserved must hold exactly 4 elements when marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct GetVersionOutParams
    {
        public byte bVersion;
        public byte bRevision;
        public byte bReserved;
        public byte bIDEDeviceMap;
        public uint fCapabilities;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] dwReserved; // For future use.
    }

    /// <summary>
    /// Packed with no padding: 4 + 8 (IdeRegs) + 1 + 3 + 16 + 1 = 33 bytes. bBuffer is a single
    /// byte marking where the input data begins.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SendCmdInParams
    {
        public uint cBufferSize;
        //Buffer size in bytes
        public IdeRegs irDriveRegs;
        //Structure with drive register values.
        public byte bDriveNumber;
        //Physical drive number to send command to (0,1,2,3).
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] bReserved;
        //Reserved for future expansion.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] dwReserved;
        //For future use.
        public byte bBuffer;                //Input buffer.
    }
    
    /// <summary>
    /// Packed with no padding: a 4-byte size, then DriverStatus (12 bytes), then the returned data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SendCmdOutParams
    {
        public uint cBufferSize;
        //Size of bBuffer in bytes

        public DriverStatus DriverStatus;
        //Driver status structure.

        public IdSector bBuffer;
        //Buffer of arbitrary length in which to store the data read from the drive.
    }

    /// <summary>
    /// Eight single-byte registers, 8 bytes in all, in this exact order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct IdeRegs
    {
        public byte bFeaturesReg;
        //Used for specifying SMART "commands".
        public byte bSectorCountReg;
        //IDE sector count register
        public byte bSectorNumberReg;
        //IDE sector number register
        public byte bCylLowReg;
        //IDE low order cylinder value
        public byte bCylHighReg;
        //IDE high order cylinder value
        public byte bDriveHeadReg;
        //IDE drive/head register
        public byte bCommandReg;
        //Actual IDE command.
        public byte bReserved;
        //Reserved for future use.  Must be zero.
    } 
    /// <summary>
    /// Packed size is 1 + 1 + 2 + 2 × 4 = 12 bytes. The reserved arrays must match their SizeConst
    /// lengths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    internal struct DriverStatus
    {
        public byte bDriverError;
        //Error code from driver, or 0 if no error.

        public byte bIDEStatus;
        //Contents of IDE Error register.
        //Only valid when bDriverError is SMART_IDE_ERROR.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] bReserved;
        //Reserved for future expansion.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] dwReserved;
        //Reserved for future expansion.

    }

}
