/*
 * Wraps a few user32 and kernel32 calls: one finds the time since the user's last keyboard or
 * mouse input, and one brings a WPF window to the foreground.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace ZenreVio.Classes
{
    public static class Win32
    {


        private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const int KEYEVENTF_KEYUP = 0x0002;
        private const int VK_MENU = 0x12;

        [DllImport("User32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        internal struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }
        public static uint GetIdleTime()
        {
            var lastInPut = new LASTINPUTINFO();
            // GetLastInputInfo needs cbSize set to the struct's size before the call.
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            GetLastInputInfo(ref lastInPut);

            // Both tick counts are 32-bit here, so unsigned subtraction still gives the elapsed
            // time across a wrap; tick 10000 and last input at 7000 give 3000 ms idle.
            return (uint)GetTickCount64() - lastInPut.dwTime;
        }

        [DllImport("kernel32.dll")]
        public static extern ulong GetTickCount64();
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]

        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        public static void ForceActivate(this Window window)
        {
            // Windows lets a process take the foreground only under some conditions, such as
            // having received the last input event, so a synthetic Alt press and release is sent
            // before SetForegroundWindow.
            keybd_event(VK_MENU, 0x45, KEYEVENTF_EXTENDEDKEY, 0);
            Thread.Sleep(2);
            keybd_event(VK_MENU, 0x45, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, 0);
            var nativeWindowHandle = new WindowInteropHelper(window).Handle;
            SetForegroundWindow(nativeWindowHandle);
        }
    }
}
