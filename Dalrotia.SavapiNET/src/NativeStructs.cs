using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Start-up settings handed to the engine; built from SavapiGlobalInitProperties.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GlobalInitProperties
    {
        /// <summary>
        /// The engine reads these fields in this order. Reordering or resizing one shifts every
        /// field after it.
        /// </summary>
        public uint ProgramType;
        public uint ApiMajorVersion;
        public uint ApiMinorVersion;
        /// <summary>
        /// LPStr passes a pointer to a null-terminated ANSI copy of the string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string EngineDirectoryPath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string VdfDirectoryPath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string KeyFileName;
    }

    /// <summary>
    /// Four 32-bit numbers in the engine's order: major, minor, then the two build parts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SAVAPI_version
    {
        public uint major;
        public uint minor;
        public uint build_major;
        public uint build_minor;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct OnAccessInitData
    {
        public uint scmPendingTime;
        public uint threadsNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ApcInitData
    {
        public ApcScanMode ScanMode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string LibraryPath;
        [MarshalAs(UnmanagedType.LPStr)]
        public string CertificatePath;
        public uint BlackoutRetries;
        public uint BlackoutTimeout;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SAVAPI_instance_init
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SAVAPI_signal_data
    {
    }

    /// <summary>
    /// The engine's callback record. Type says which member of Data holds the pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CallbackData
    {
        public CallbackTypes Type;
        public CallbackPayload Data;
    }

    /// <summary>
    /// One pointer, to the structure that CallbackData.Type names.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CallbackPayload
    {
        /// <summary>
        /// All members share offset 0. Read only the one that CallbackData.Type names; the others
        /// are the same pointer under another name.
        /// </summary>
        [FieldOffset(0)] public IntPtr FileStatus;
        [FieldOffset(0)] public IntPtr Error;
        [FieldOffset(0)] public IntPtr ArchiveOpen;
        [FieldOffset(0)] public IntPtr ApcScan;
        [FieldOffset(0)] public IntPtr OnAccessFileResult;
    }

    /// <summary>
    /// Embedded by value in FileStatusData and OpenArchiveData, so its size is part of theirs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FileDetails
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string Name;
        public FileTypeFlags Type;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MalwareInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Type;
        public uint Removable;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Message;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FileStatusData
    {
        /// <summary>
        /// The nested structures sit inline, not behind pointers.
        /// </summary>
        public FileDetails FileDetails;
        public ScanStatus ScanAnswer;
        public MalwareInfo MalwareInfo;
    }

    /// <summary>
    /// Code is a Status, ScanWarnings or ScanInfo value as ErrorLevel says.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ErrorData
    {
        public ErrorCategory Category;
        public ErrorLevel ErrorLevel;
        /// <summary>
        /// A plain int, so the same field can hold a value from any of the three enums. Cast it
        /// according to ErrorLevel before use.
        /// </summary>
        public int Code;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OpenArchiveData
    {
        public FileDetails FileDetails;
    }

    /// <summary>
    /// Threat description reported for a cloud scan event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ApcReportData
    {
        public uint EventId;
        [MarshalAs(UnmanagedType.LPStr)]
        public string Description;
    }

    /// <summary>
    /// What a scanner's user (JalleLix) records for the file in hand.
    /// </summary>
    public struct ScannerUserData
    {
        public bool malwareFound;
        public string malwareName;
        public string malwareType;
        public ScanStatus scanAnswer;
        public string filePath;
        public uint isRemovable;
        public string message;
    }
}
