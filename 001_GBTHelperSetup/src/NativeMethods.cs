/*
 * Thin Win32 wrappers that schedule a delete at reboot and that check for or remove a file's
 * Zone.Identifier alternate data stream; each wrapper turns an exception into false or a silent
 * no-op.
 */
using System;
using System.Runtime.InteropServices;

namespace GBTHelper.Setup
{
    /// <summary>重启后删除与「来自网络」标记（Zone.Identifier 数据流）。系统调用失败时按没做到处理。</summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetFileAttributes(string fileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DeleteFile(string fileName);

        private const uint InvalidFileAttributes = 0xFFFFFFFF;

        /// <summary>登记为重启后删除（文件或空目录）。</summary>
        public static bool DeleteOnReboot(string path)
        {
            try { return Engine.MoveFileEx(path, null, Engine.MoveFileDelayUntilReboot); }
            catch { return false; }
        }

        public static bool HasZoneIdentifier(string path)
        {
            // The stream is addressed as path:Zone.Identifier. GetFileAttributes returning
            // 0xFFFFFFFF means the stream is missing or unreadable, so it counts as absent.
            try { return GetFileAttributes(path + ":Zone.Identifier") != InvalidFileAttributes; }
            catch { return false; }
        }

        public static void RemoveZoneIdentifier(string path)
        {
            try { DeleteFile(path + ":Zone.Identifier"); }
            catch { }
        }
    }
}
