/*
 * Edits the cover section of a Word package on disk and provides two helpers for a Word automation
 * session. StripCoverReferences rewrites word/document.xml inside the zip, removing header/footer
 * references and the title-page flag from one section match. The other methods reopen a document
 * for rollback and build a revision token.
 */
using System;
using System.IO;
using System.IO.Compression;
namespace GBTHelper.Core {
    internal static partial class WordBridge
    {
        // 以可写方式打开副本, 在封面节上原地摘除页眉页脚引用与 titlePg。
        // 失败一律返回 false 并记录。
        private static bool StripCoverReferences(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
                // Update mode needs a read-write stream so the entry can be rewritten in the same
                // file.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                using (var zip = new ZipArchive(fs, ZipArchiveMode.Update))
                {
                    var entry = zip.GetEntry("word/document.xml");
                    if (entry == null) return false;
                    string xml = ReadArchiveEntry(entry);
                    var matches = SectPrRegex.Matches(xml);
                    if (matches.Count == 0) return false;
                    bool changed = false;
                    // 倒序处理, 只修第一个带封面页边距标记的节
                    for (int i = matches.Count - 1; i >= 0; i--)
                    {
                        var m = matches[i];
                        // Sections without the cover marker are skipped, so only the last marked
                        // section in the document is edited.
                        if (!CoverPgMarMarker.IsMatch(m.Value)) continue;
                        string stripped = HdrFtrRefRegex.Replace(m.Value, string.Empty);
                        stripped = TitlePgRegex.Replace(stripped, string.Empty);
                        // If neither removal changed the text, the entry is not rewritten and the
                        // method returns false.
                        if (string.Equals(stripped, m.Value, StringComparison.Ordinal)) break;
                        // The splice uses the index from the unmodified string, which holds only
                        // because one replacement is made before break.
                        xml = xml.Remove(m.Index, m.Length).Insert(m.Index, stripped);
                        changed = true;
                        break;
                    }
                    if (changed)
                    {
                        WriteArchiveEntry(zip, entry, xml);
                        Diag.Log("WordBridge：已摘除封面页眉页脚引用（" + Path.GetFileName(path) + "）");
                    }
                    return changed;
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：摘除封面引用失败：" + ex.Message);
                return false;
            }
        }
        // 优先打开原文档, 不可用时回落到临时副本。
        private static object OpenForRollback(dynamic app, string originalPath, string workPath, bool hadPath)
        {
            // A null result from Open falls through to the working copy.
            if (hadPath && File.Exists(originalPath))
            {
                object rollbackDoc = app.Documents.Open(originalPath, false, false);
                if (rollbackDoc != null)
                {
                    return rollbackDoc;
                }
            }
            if (File.Exists(workPath))
            {
                object workDoc = app.Documents.Open(workPath, false, false);
                if (workDoc != null)
                {
                    return workDoc;
                }
            }
            // This is reached when neither file exists or both opens return null; exceptions
            // thrown by Open propagate.
            throw new InvalidOperationException("原文档与临时副本都无法打开");
        }
        // 以正文末尾位置与段落数组成版本标记, 取不到时返回 null。
        private static string PackageRevisionToken(dynamic doc)
        {
            try
            {
                // For example, content ending at 5120 with 37 paragraphs gives "5120/37".
                return Convert.ToString(doc.Content.End) + "/"
                     + Convert.ToString(doc.Paragraphs.Count);
            }
            catch
            {
                return null;
            }
        }
    }
}
