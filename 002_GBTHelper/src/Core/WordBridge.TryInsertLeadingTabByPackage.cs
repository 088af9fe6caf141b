/*
 * Replaces one Word paragraph with a rewritten copy built from its own OpenXML snapshot, using
 * late-bound COM calls. The paragraph's range is read and clamped, its WordOpenXML is captured,
 * and TryAddLeadingTabToPackage turns that snapshot into the replacement XML. The replacement is
 * inserted at the paragraph start before the original is deleted. The result is then checked with
 * HasFormula and the paragraph count, and the snapshot goes to RestoreParagraphFromXml when that
 * check or any earlier step fails.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Returns true only when insert, delete and check all succeed; on false, message holds the
        /// reason, and paragraphNumber indexes Word's 1-based Paragraphs collection.
        /// </summary>
        private static bool TryInsertLeadingTabByPackage(dynamic doc, int paragraphNumber, out string message)
        {
            message = null;
            // Stays null until the snapshot is taken, so the outer handler attempts a restore only
            // once there is something to restore.
            string snapshotXml = null;
            int paragraphCount = -1;

            try
            {
                dynamic para = doc.Paragraphs[paragraphNumber];
                dynamic paraRange = para.Range;
                int pStart = Convert.ToInt32(paraRange.Start);
                int pEnd = Convert.ToInt32(paraRange.End);
                int docEnd = Convert.ToInt32(doc.Content.End);
                // The paragraph end can run past the content end; for example, End 120 with
                // content End 118 is clamped to 118.
                if (pEnd > docEnd)
                {
                    pEnd = docEnd;
                }

                if (pStart < 0 || pStart >= pEnd)
                {
                    message = "公式段范围异常（Start=" + pStart + "，End=" + pEnd + "），未执行包级替换。";
                    return false;
                }

                // Recorded before any edit, so the later check can confirm the paragraph total
                // came back unchanged.
                paragraphCount = Convert.ToInt32(doc.Paragraphs.Count);
                snapshotXml = Convert.ToString(paraRange.WordOpenXML);
                if (string.IsNullOrEmpty(snapshotXml))
                {
                    message = "取不到公式段的 OpenXML 快照。";
                    return false;
                }

                string tabParaXml;
                if (!TryAddLeadingTabToPackage(snapshotXml, out tabParaXml, out message))
                {
                    return false;
                }

                // ---- 先插后删：在 pStart 插入新段，再删除其后的原段 ----
                bool inserted = false;
                try
                {
                    Diag.Log("WordBridge：前导Tab先插后删：pStart=" + pStart + " pEnd=" + pEnd + " docEnd=" + docEnd + " 段数=" + paragraphCount + " 段样式=" + ParagraphStyleName(doc.Paragraphs[paragraphNumber].Range) + " 段文本=" + (Convert.ToString(paraRange.Text) ?? string.Empty).Replace("\r", "\\r").Replace("\a", "\\a").Trim());
                    // After this insert, the new paragraph starts at pStart and the original
                    // follows it, which is why Next() is used to find the paragraph to delete.
                    doc.Range(pStart, pStart).InsertXML(tabParaXml, 0);
                    // Set only after InsertXML returns, so the handler removes a copy only when
                    // one was actually added.
                    inserted = true;
                    dynamic newPara = doc.Range(pStart, pStart).Paragraphs[1];
                    dynamic oldPara = newPara.Next();
                    if (oldPara == null)
                    {
                        throw new Exception("插入后找不到原段落（Paragraph.Next 为空）。");
                    }

                    int delStart = Convert.ToInt32(oldPara.Range.Start);
                    int delEnd = Convert.ToInt32(oldPara.Range.End);
                    doc.Range(delStart, delEnd).Delete();
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：前导Tab先插后删失败：" + ex.Message);
                    if (inserted)
                    {
                        try
                        {
                            // The copy still begins at pStart, so deleting it returns the document
                            // to its state before the insert; the exception is then rethrown to
                            // the outer handler, which also restores from the snapshot.
                            dynamic newPara = doc.Range(pStart, pStart).Paragraphs[1];
                            int delStart = Convert.ToInt32(newPara.Range.Start);
                            int delEnd = Convert.ToInt32(newPara.Range.End);
                            doc.Range(delStart, delEnd).Delete();
                            Diag.Log("WordBridge：已删除插入副本，文档回到插入前状态");
                        }
                        catch (Exception ex2)
                        {
                            Diag.Log("WordBridge：删除插入副本失败：" + ex2.Message);
                        }
                    }
                    throw;
                }

                // ---- 验收 ----
                dynamic verify = HasFormula(doc.Paragraphs[paragraphNumber].Range);
                // One paragraph inserted and one deleted should leave the count as it was, for
                // example 40 before and 40 after; any other total, or a false formula check,
                // triggers a restore.
                if (!(verify && Convert.ToInt32(doc.Paragraphs.Count) == paragraphCount))
                {
                    message = "整段 XML 替换后公式或段数异常。";
                    if (!string.IsNullOrEmpty(snapshotXml))
                    {
                        RestoreParagraphFromXml(doc, paragraphNumber, snapshotXml);
                    }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Catches anything thrown above, including the rethrow from the insert-then-delete
                // block, and reports it through message instead of propagating.
                message = "整段 XML 插入前导 Tab 失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                try
                {
                    if (!string.IsNullOrEmpty(snapshotXml))
                    {
                        RestoreParagraphFromXml(doc, paragraphNumber, snapshotXml);
                    }
                }
                catch (Exception ex2)
                {
                    Diag.Log("WordBridge：前导 Tab XML 失败后回滚也失败：" + ex2.Message);
                }
                return false;
            }
        }
    }
}
