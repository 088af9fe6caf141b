/*
 * Strips every header and footer reference from a Word document's cover section by editing a saved
 * copy of the file rather than the live document. The document is first saved to a uniquely named
 * temporary .docx and closed. The references are then removed from that file on disk, and the file
 * is opened again in the same Word instance. A document that has a path is saved back over the
 * user's file and reopened from there. On any failure it tries to reopen a document so the user is
 * not left with nothing open, and it reports the problem through the error string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using DWdoc = Microsoft.Office.Interop.Word.Document;
using DWrange = Microsoft.Office.Interop.Word.Range;
using DWtable = Microsoft.Office.Interop.Word.Table;
using DWcell = Microsoft.Office.Interop.Word.Cell;
using DWshape = Microsoft.Office.Interop.Word.Shape;
using DWinlineShape = Microsoft.Office.Interop.Word.InlineShape;
using DWseries = Microsoft.Office.Interop.Word.Series;
using DWchart = Microsoft.Office.Interop.Word.Chart;
using DWfont = Microsoft.Office.Interop.Word.Font;

namespace GBTHelper.Core {
    static partial class WordBridge {
        /// <summary>
        /// Removes header/footer references from a section that looks like a cover sheet.
        /// Returns the document that should be mutated after the cleanup; callers must
        /// use the returned document because the source document is closed during
        /// the cleanup.
        /// </summary>
        public static bool CollapseCoverFurniture(object doc, out string error,
                                                  out object reloadedDoc) {
            reloadedDoc = null;
            error = null;
            try {
                if (doc == null) { error = "当前没有打开的文档。"; return false; }
                dynamic src = doc;
                // A single section means the cover and body share one set of headers and footers,
                // so removing the cover's references would also strip the body's.
                if (src.Sections.Count < 2) {
                    error = "文档只有一节，封面与正文共用页眉页脚，不能单独清理。请先让封面独立成节。";
                    return false;
                }
                dynamic app = src.Application;
                bool hadPath = !string.IsNullOrEmpty((string)src.Path);
                string originalFullName = hadPath ? (string)src.FullName : string.Empty;
                // Edits not yet written to the user's file survive only in the temporary copy.
                bool hadUnsavedEdits = hadPath && !(bool)src.Saved;
                string tempPath = Path.Combine(
                    Path.GetTempPath(),
                    "GBTHelper_coverfix_" + Guid.NewGuid().ToString("N") + ".docx");

                // This check runs before anything is saved or closed, so the live document is
                // untouched. A true result with a null reloadedDoc tells the caller to keep using
                // the document it passed in.
                if (!CoverHasHeaderFooterReferences(doc)) {
                    reloadedDoc = null;
                    return true;
                }

                // Work on a temporary copy, then replace the live document with
                // the cleaned result.
                src.SaveAs2(tempPath);
                try {
                    // Passing 0 closes without saving, which is safe because the temporary copy
                    // already holds every edit. A failure here is only logged, so the cleanup
                    // still goes ahead.
                    src.Close(0);
                    InvalidatePackageCache();
                } catch (Exception ex) {
                    Diag.Log("WordBridge：清理封面页眉页脚前关闭文档失败：" + ex.Message);
                }

                try {
                    if (!StripCoverReferences(tempPath)) {
                        // The last argument is true only when the user's file on disk still
                        // matches the document. For example, a named document with no pending
                        // changes gives true, while one with unsaved edits or an untitled one
                        // gives false.
                        reloadedDoc = OpenForRollback(app, originalFullName,
                                                      tempPath, hadPath && !hadUnsavedEdits);
                        error = "未能在临时副本上摘除封面页眉页脚引用，已恢复原文档，请重试。";
                        Diag.Log("WordBridge：" + error);
                        return false;
                    }
                    dynamic cleanDoc = app.Documents.Open(tempPath, false, false);
                    // An untitled document has no user file to write back to, so the cleaned
                    // temporary copy itself becomes the live document.
                    if (hadPath) {
                        // Save under the user's filename and reopen it from there.
                        cleanDoc.SaveAs2(originalFullName);
                        cleanDoc.Close(0);
                        reloadedDoc = app.Documents.Open(originalFullName, false, false);
                    } else {
                        reloadedDoc = cleanDoc;
                    }
                    InvalidatePackageCache();
                    Diag.Log("WordBridge：已移除封面节全部页眉页脚引用并重载文档");
                    return true;
                } catch (Exception ex) {
                    Diag.Log("WordBridge：清理封面页眉页脚中途失败，尝试恢复文档："
                        + ex.Message);
                    try {
                        reloadedDoc = OpenForRollback(app, originalFullName,
                                                      tempPath, hadPath && !hadUnsavedEdits);
                        error = "清理封面页眉页脚失败（" + ex.Message + "），已重新打开文档，请重试。";
                    } catch (Exception reopenEx) {
                        // The temporary copy is deliberately left in place here, so the message
                        // points the user to it as the only surviving copy of the content.
                        error = "清理封面页眉页脚失败，且恢复文档也失败（"
                                + reopenEx.Message + "）。文档内容已保留在 "
                                + tempPath + "，请手动打开后另存。";
                    }
                    Diag.Log("WordBridge：" + error);
                    return false;
                }
            } catch (Exception ex) {
                // This catch handles failures before the temporary save finishes, such as reading
                // the sections or running SaveAs2. At that stage the original document is still
                // open.
                error = "清理封面页眉页脚失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return false;
            }
        }
    }
}
