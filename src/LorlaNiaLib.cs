using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

/// <summary>
/// Native helpers from LorlaNiaLibrary.dll; every entry point uses the cdecl calling convention
/// with ANSI strings.
/// </summary>
public class LorlaNiaLib
{
    /// <summary>
    /// Returns the version of the LorlaNiaLibrary.
    /// </summary>
    [DllImport("LorlaNiaLibrary.dll",
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]
    public static extern int GetLorlaNiaLibraryVersion();

    /// <summary>
    /// Starts suppressing office startup dialogs.
    /// </summary>
    [DllImport("LorlaNiaLibrary.dll",
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]
    public static extern int StartSuppressingOfficeDialogs();

    /// <summary>
    /// Stops suppressing office startup dialogs.
    /// </summary>
    [DllImport("LorlaNiaLibrary.dll",
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]
    public static extern int StopSuppressingOfficeDialogs();

    /// <summary>
    /// Initializes the Library
    /// </summary>
    [DllImport("LorlaNiaLibrary.dll",
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]
    public static extern int InitializeLibrary([MarshalAs(UnmanagedType.LPStr)] string path1,
                                               [MarshalAs(UnmanagedType.LPStr)] string path2,
                                               [MarshalAs(UnmanagedType.LPStr)] string path3,
                                               [MarshalAs(UnmanagedType.LPStr)] string path4,
                                               [MarshalAs(UnmanagedType.LPStr)] string path5,
                                               [MarshalAs(UnmanagedType.LPStr)] string log,
											   Int32 bChinese);

    /// <summary>
    /// Debug helper for external debug window
    /// </summary>
    [DllImport("LorlaNiaLibrary.dll",
        CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Ansi)]
    public static extern int LogToDebugWindow([MarshalAs(UnmanagedType.LPStr)] string message, Int32 delay_ms);
}
