/*
 * Reads and rewrites single text parts of a zip package and writes them as UTF-8 without a byte
 * order mark. Write replaces an entry by deleting it and creating a new one under the same name.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GBTHelper.Core
{
    /// <summary>.docx / .dotx 包里一个部件的文本读写（UTF-8，不带 BOM）。</summary>
    internal static class ZipParts
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static string Read(ZipArchiveEntry entry, Encoding encoding)
        {
            // With no encoding given, UTF-8 is assumed, but a byte order mark in the part
            // overrides that because detection is on.
            using (var reader = new StreamReader(entry.Open(), encoding ?? Utf8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>整体改写 entry 的内容（包须以 Update 方式打开）。</summary>
        public static void Write(ZipArchive archive, ZipArchiveEntry entry, string content)
        {
            string name = entry.FullName;
            // After Delete, the passed entry can no longer be used; the content goes into the
            // newly created entry.
            entry.Delete();
            ZipArchiveEntry fresh = archive.CreateEntry(name, CompressionLevel.Optimal);
            using (var writer = new StreamWriter(fresh.Open(), Utf8))
            {
                writer.Write(content ?? string.Empty);
            }
        }
    }
}
