/*
 * Appends time-stamped lines to gbthelper.log under the application data root, and holds one
 * process-wide flag. Log never throws, and EnsureLogDir reports whether the folder could be
 * created, with a message when it couldn't.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper
{
    /// <summary>
    /// 加载项日志：逐行追加到数据根目录下的 gbthelper.log，写不进去时不影响调用方。
    /// </summary>
    internal static class Diag
    {
        private static readonly object Sync = new object();

        /// <summary>孤立横排页经用户确认保留（WordBridge 询问后置位），本进程内不再移除。</summary>
        public static bool KeepOrphanLandscape;

        public static string LogDir { get { return AppPaths.Root; } }

        /// <summary>
        /// Recomputed from AppPaths.Root on every access.
        /// </summary>
        public static string LogPath { get { return Path.Combine(LogDir, "gbthelper.log"); } }

        public static bool EnsureLogDir(out string message)
        {
            message = null;
            try
            {
                Directory.CreateDirectory(LogDir);
                return true;
            }
            catch (Exception ex)
            {
                message = "无法创建日志目录 " + LogDir + "：" + ex.Message;
                return false;
            }
        }

        public static void Log(string text)
        {
            try
            {
                // The lock serializes appends from threads in this process, so lines don't
                // interleave.
                lock (Sync)
                {
                    File.AppendAllText(LogPath,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine,
                        Encoding.UTF8);
                }
            }
            catch
            {
            }
        }
    }
}
