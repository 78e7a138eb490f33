using System;
using System.Runtime.InteropServices;

namespace HelperLibrary
{
    /// <summary>
    /// Calls into user32.dll (Windows only).
    /// </summary>
    public static class User32
    {
        /// <summary>How ShowWindow shows the window (Win32 SW_* values).</summary>
        public enum ShowWindowFlags
        {
            Maximize = 3
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowFlags flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
