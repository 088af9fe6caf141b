/*
 * Writes timestamped setup lines both to an append-mode file under the data root and to
 * subscribers of Line, which the wizard uses for its detail box. Prepare must run first for lines
 * to reach the file. StopFile closes the file so it can be deleted, while later lines still reach
 * subscribers. One lock guards the shared writer.
 */
using System;
using System.IO;
using System.Text;

namespace GBTHelper.Setup
{
    /// <summary>安装日志：写到 Ctx.LogPath，同时逐行交给向导的详情区。</summary>
    internal static class Log
    {
        private static readonly object Gate = new object();
        private static StreamWriter _file;

        /// <summary>每写一行就触发一次（向导据此刷新详情区）。</summary>
        public static event Action<string> Line;

        /// <summary>打开日志文件（追加），开始新的一轮记录。</summary>
        public static void Prepare()
        {
            lock (Gate)
            {
                CloseFile();
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Ctx.LogPath));
                    // The file is UTF-8 without a byte-order mark and auto-flushes, so each line
                    // is on disk as soon as it is written. If the file can't be opened, the writer
                    // stays null and lines go to subscribers only.
                    _file = new StreamWriter(Ctx.LogPath, true, new UTF8Encoding(false)) { AutoFlush = true };
                }
                catch { _file = null; }
            }
        }

        public static void Head(string text) { Write("==== " + text + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ===="); }
        public static void Info(string text) { Write("    " + text); }
        public static void Ok(string text) { Write("[√] " + text); }
        public static void Warn(string text) { Write("[!] " + text); }
        public static void Err(string text) { Write("[×] " + text); }

        /// <summary>关掉日志文件，让它可以被删除；之后的行只交给向导。</summary>
        public static void StopFile()
        {
            lock (Gate) CloseFile();
        }

        private static void CloseFile()
        {
            if (_file == null) return;
            try { _file.Dispose(); } catch { }
            _file = null;
        }

        private static void Write(string text)
        {
            string line = DateTime.Now.ToString("HH:mm:ss") + " " + text;
            lock (Gate)
            {
                try { if (_file != null) _file.WriteLine(line); } catch { }
            }
            Action<string> handler = Line;
            // The handler is copied to a local and raised outside the lock, so a subscriber that
            // logs again or unsubscribes doesn't run while the file lock is held.
            if (handler != null) handler(line);
        }
    }
}
