/*
 * Applies the page-numbering scheme and body-section margins to a saved .docx by editing
 * word/document.xml inside the zip package in place. The path and extension are checked first,
 * then the package is opened for update and the body-name style ID is resolved. The XML is
 * transformed in two stages (page numbers, then margins), and the entry is rewritten only if the
 * text changed. IOExceptions are retried, while any other failure ends the call with a message in
 * error.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // ============================================================
        // 写入「页码体系」：前置部分大写罗马、正文阿拉伯
        // ============================================================

        /// <summary>
        /// 给已保存的 .docx 写入页码体系（前置大写罗马 / 正文阿拉伯），
        /// 并把正文节页边距归一为 GB/T 1.1 版心。
        /// 直接通过 System.IO.Compression 读写包内的 word/document.xml；
        /// 文件被占用时最多重试 6 次。
        /// </summary>
        public static bool ApplySkeletonPageNumbersToFile(string path, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                error = "文件不存在：" + path;
                return false;
            }
            var ext = Path.GetExtension(path);
            if (!string.Equals(ext, ".docx", StringComparison.OrdinalIgnoreCase))
            {
                error = "只有 .docx 支持写入页码体系。";
                return false;
            }

            IOException lastIo = null;
            // Six attempts with a 250 ms pause before each retry, so at most five pauses (about
            // 1.25 s in total) before giving up.
            for (int attempt = 0; attempt < 6; attempt++)
            {
                if (attempt > 0) Thread.Sleep(250);
                try
                {
                    // Changes to an Update-mode ZipArchive are committed to the stream when it is
                    // disposed, so the file is complete only once both usings have closed.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                    using (var zip = new ZipArchive(fs, ZipArchiveMode.Update))
                    {
                        var entry = zip.GetEntry("word/document.xml");
                        if (entry == null) { error = "包内缺少 word/document.xml。"; return false; }

                        // 「正文标准名称」样式 ID
                        string bodyNameStyleId = ResolveBodyNameStyleId(zip);
                        // Without the style ID the page numbering cannot be placed, so the call
                        // stops before reading or changing the XML.
                        if (string.IsNullOrEmpty(bodyNameStyleId))
                        {
                            error = "找不到「GBalritro_正文标准名称」样式，跳过页码写入。";
                            return false;
                        }

                        string body = ReadArchiveEntry(entry);
                        string updated;
                        if (!TryApplySkeletonPageNumbers(body, bodyNameStyleId, out updated, out error))
                        {
                            // error 已填，不抛异常
                            return false;
                        }

                        // 把正文分节符里的页边距归一（GB/T 1.1 版心）
                        string bodyWithMargins = NormalizeBodyMargins(updated);
                        // The ordinal comparison only detects whether margin normalization altered
                        // the text, which decides whether to log it.
                        if (!string.Equals(bodyWithMargins, updated, StringComparison.Ordinal))
                        {
                            Diag.Log("WordBridge：正文节页边距已归一为 GB/T 1.1 版心（编号顶 25 mm / 编号底至正文 5 mm，即上边距 32.8 mm / 下 20 mm / 装订线 5 mm）");
                            updated = bodyWithMargins;
                        }

                        // Comparing with the original body skips the rewrite when neither stage
                        // changed the XML.
                        if (!string.Equals(body, updated, StringComparison.Ordinal))
                        {
                            WriteArchiveEntry(zip, entry, updated);
                            Diag.Log("WordBridge：已写入页码体系（前置大写罗马 / 正文阿拉伯）——" + Path.GetFileName(path));
                        }
                        else
                        {
                            Diag.Log("WordBridge：页码体系已是目标状态 —— " + Path.GetFileName(path));
                        }
                        return true;
                    }
                }
                catch (IOException ioEx) { lastIo = ioEx; }
                catch (Exception ex)
                {
                    error = "写入页码体系失败：" + ex.Message;
                    Diag.Log("WordBridge：" + error);
                    return false;
                }
            }
            // Reached only after all six attempts threw IOException, because every other path
            // returns inside the loop, so lastIo is set here.
            error = "写入页码体系失败（文件仍被占用）：" + lastIo.Message;
            Diag.Log("WordBridge：" + error);
            return false;
        }
    }
}
