namespace System.Runtime.InteropServices.APIs
{
    /// <summary>
    /// Calls into shell32.dll (Windows only).
    /// </summary>
    public static class APIsShell
    {
        /// <summary>
        /// Runs the verb ("open", ...) on the file with the given parameters. Results above 32 mean
        /// success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ShellExecuteW")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
    }
}
