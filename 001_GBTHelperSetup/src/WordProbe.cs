/*
 * Tells whether Word is running with a main window, ignoring processes that have none.
 */
using System;
using System.Diagnostics;

namespace GBTHelper.Setup
{
    internal static class WordProbe
    {
        /// <summary>Word 正在运行，且有可见窗口。</summary>
        public static bool VisibleRunning()
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName("WINWORD"))
                {
                    // Each process object is disposed, including the one the method returns on.
                    using (p)
                        if (p.MainWindowHandle != IntPtr.Zero) return true;
                }
            }
            catch { }
            return false;
        }
    }
}
