/*
 * Rebuilds an open Word document by round-tripping it through a uniquely named temporary .docx, so
 * that page numbering can be written into the file package while Word does not hold it. The live
 * document is saved to that path and closed, the file is patched on disk, and a new pathless
 * document is created from it and refreshed. Secondary refresh steps each have their own try, so
 * their failures are only logged. If anything on the main path throws, the catch reopens the
 * temporary file directly where possible, and finally closes any placeholder blank document.
 */
using System;
using System.IO;

namespace GBTHelper.Core {
    internal static partial class WordBridge {
        // 用临时文件重建无路径的骨架文档：先 SaveAs2 到临时 .docx，在文件上写入页码体系，
        // 再以该文件新建一份无路径文档返回，并刷新域、目次、附录条目与封面发布单位表。
        public static object RebuildPatchedSkeleton(dynamic doc, out string error) {
            // Stays null only on full success; a failed page-number write sets it even though a
            // document is still returned.
            error = null;
            string tmp = null;
            // 提升到 try 外：无论从哪个分支退出，finally 都能把垫住 Word 的空白文档关掉。
            dynamic vBlank = null;
            try {
                if (doc == null) { error = "当前没有打开的文档。"; return null; }
                dynamic vApp = Application;
                if (vApp == null) { error = "无法访问 " + HostName + "。"; return null; }
                // The "N" format yields 32 hex digits without hyphens, giving each call its own
                // temp path.
                tmp = Path.Combine(Path.GetTempPath(), "GBTHelper_pn_" + Guid.NewGuid().ToString("N") + ".docx");
                // 只剩一份文档时先新建一份空白文档垫住 Word，避免关闭骨架文档时 Word 随之退出。
                // 这一步失败只记日志，不阻断主路径。
                try {
                    if (Convert.ToInt32(vApp.Documents.Count) <= 1) {
                        vBlank = vApp.Documents.Add();
                        if (vBlank != null) {
                            // 先激活空白文档，再把待重建的骨架文档切回前台，
                            // 后续 SaveAs2 仍作用于 doc。
                            try { vBlank.Activate(); }
                            catch (Exception exAct) { Diag.Log("WordBridge：垫住 Word 的空白文档激活失败：" + exAct.Message); }
                            try { doc.Activate(); }
                            catch (Exception exDoc) { Diag.Log("WordBridge：切回待重建文档失败：" + exDoc.Message); }
                        }
                    }
                }
                catch (Exception exAnchor) { Diag.Log("WordBridge：创建重建用空白文档失败（继续尝试）：" + exAnchor.Message); }
                // From here on tmp exists on disk, so any later exception lets the catch reopen it
                // instead of losing the content.
                doc.SaveAs2(tmp);
                // 关掉已存为临时文件的骨架：Close(0) = wdDoNotSaveChanges，不弹窗。
                try { doc.Close(0); InvalidatePackageCache(); }
                catch (Exception exCl) { Diag.Log("WordBridge：关闭临时骨架失败：" + exCl.Message); }
                // 在磁盘上落页码体系，完成后再以这份文件新建一份「无路径、有页码」的文档。
                string applyError;
                // A false result is not fatal: applyError is kept in error and the unpatched temp
                // file is still used below.
                bool wrote = ApplySkeletonPageNumbersToFile(tmp, out applyError);
                if (!wrote) error = applyError;
                // Documents.Add treats the path as a template, so the new document has no saved
                // path.
                dynamic vNew = vApp.Documents.Add(tmp);
                if (vNew == null) throw new InvalidOperationException("Documents.Add 返回 null（" + tmp + "）");
                // 重建后刷新正文域与目次。
                try { vNew.Fields.Update(); }
                catch (Exception exFields) { Diag.Log("WordBridge：重建后更新域失败：" + exFields.Message); }
                try {
                    // Word collections are 1-based; only the first table of contents is refreshed.
                    if (vNew.TablesOfContents.Count > 0) vNew.TablesOfContents[1].Update();
                }
                catch (Exception exToc) { Diag.Log("WordBridge：重建后更新目次失败：" + exToc.Message); }
                try { CompactAnnexTocEntries(vNew); }
                catch (Exception exCompact) { Diag.Log("WordBridge：重建后整理附录条目失败：" + exCompact.Message); }
                // This call has no try of its own, so an exception here takes the recovery path
                // below.
                EnsureActive(vApp, vNew);
                // 重建后校正封面发布单位表。
                try { NormalizeCoverPublisherTable(vNew); }
                catch (Exception exCover) { Diag.Log("WordBridge：重建后校正发布单位表失败：" + exCover.Message); }
                if (wrote) Diag.Log("WordBridge：已重建无路径文档，页码体系（前置大写罗马 / 正文阿拉伯）已生效");
                else Diag.Log("WordBridge：已重建无路径文档，但页码体系未写入 —— " + error);
                if (vBlank != null) {
                    // 关掉垫住的空白文档。
                    try { vBlank.Close(0); }
                    catch (Exception exBlankClose) { Diag.Log("WordBridge：关闭重建用空白文档失败：" + exBlankClose.Message); }
                    // Clearing the reference stops finally from closing the blank document a
                    // second time.
                    vBlank = null;
                }
                // The temp file is deleted only on success; failure paths keep it for recovery.
                TryDeleteFile(tmp);
                return vNew;
            }
            catch (Exception ex) {
                string msg = ex.Message;
                // 重建失败时尝试直接打开临时文件，用户仍能看到自己的文档（页码没写上但内容在）。
                if (tmp != null && File.Exists(tmp)) {
                    try {
                        // The file is opened itself (not confirming conversions, not read-only),
                        // so the recovered document keeps the temp path rather than being
                        // pathless.
                        dynamic vrec = Application.Documents.Open(tmp, false, false);
                        if (vrec != null) {
                            try { vrec.Activate(); }
                            catch (Exception exRestore) { Diag.Log("静默忽略 [WordBridge.cs:5337 激活恢复出的文档失败]：" + exRestore.Message); }
                            // Appends to any earlier page-number error with a separator; with
                            // error null, only the recovery message remains.
                            error = (string.IsNullOrEmpty(error) ? string.Empty : error + "；") + "文档已从临时文件恢复，但页码体系未写入（" + msg + "）。";
                            Diag.Log("WordBridge：重建失败后已从临时文件恢复文档 —— " + tmp);
                            return vrec;
                        }
                    }
                    catch (Exception exRec) { Diag.Log("WordBridge：重建失败后回滚打开临时文件也失败：" + exRec.Message); }
                    // Reached when reopening threw or returned null; replaces error and gives the
                    // user the temp path.
                    error = "重建页码文档失败：" + msg + "。文档内容已保留在 " + tmp + "，请手动打开后另存。";
                }
                else {
                    error = "重建页码文档失败：" + msg + "。";
                }
                Diag.Log("WordBridge：" + error);
                return null;
            }
            finally {
                // 无论哪条分支退出，都把仍未关闭的空白文档关掉。
                if (vBlank != null) {
                    // Runs after the return value is settled; a close failure is only logged.
                    try { vBlank.Close(0); }
                    catch (Exception exClose) { Diag.Log("WordBridge：关闭重建用空白文档失败：" + exClose.Message); }
                }
            }
        }
    }
}
