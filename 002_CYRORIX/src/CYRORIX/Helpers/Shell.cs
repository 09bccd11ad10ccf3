/*
 * Opens the Windows shell's properties sheet for a file by calling ShellExecuteEx through P/Invoke
 * with a filled-in SHELLEXECUTEINFO structure.
 */
using System;
using System.Runtime.InteropServices;

namespace CYRORIX.Helpers
{
    /// <summary>Calls into the Windows shell</summary>
    public static class Shell
    {
        /// <summary>Opens the shell's properties dialog of a file</summary>
        public static bool ShowFileProperties(string filename)
        {
            // cbSize must hold the unmanaged size of the structure, which Marshal.SizeOf gives;
            // the shell reads it to know which layout it was handed.
            var info = new ShellExecuteInfo
            {
                cbSize = Marshal.SizeOf<ShellExecuteInfo>(),
                lpVerb = "properties",
                lpFile = filename,
                nShow = SwShow,
                fMask = SeeMaskInvokeIdList
            };
            // The struct is passed by ref so the shell can write output fields back into it. The
            // call returns false when the shell cannot run the verb for this file.
            return ShellExecuteEx(ref info);
        }

        private const int SwShow = 5;
        private const uint SeeMaskInvokeIdList = 12;

        /// <summary>
        /// Sequential layout keeps the fields in the native order. CharSet.Auto, on both the struct
        /// and the import, keeps the string encoding in step with the entry point that gets chosen.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct ShellExecuteInfo
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)] public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)] public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)] public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)] public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)] public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);
    }
}
