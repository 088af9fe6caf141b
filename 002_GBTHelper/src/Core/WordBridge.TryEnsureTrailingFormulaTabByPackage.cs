/*
 * Adds a separator tab after the formula in one Word paragraph by editing that paragraph's
 * WordOpenXML rather than its text. It reads the paragraph range and XML, gets a modified copy
 * from TryAddTrailingTabToPackage, inserts the copy at the paragraph start and then deletes the
 * original paragraph, which now follows it. Afterwards it checks that the formula survived and
 * that the paragraph count is unchanged, and otherwise restores the paragraph from the saved XML
 * with RestoreParagraphFromXml.
 */
using System;
using System.IO.Compression;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 通过公式段 OpenXML 在公式后补分隔 Tab：先在段首插入改好的副本，再删除原段落；失败时按原 XML 回滚。
        /// </summary>
        private static bool TryEnsureTrailingFormulaTabByPackage(dynamic doc, int paragraphNumber, out string message)
        {
            message = null;
            string originalXml = null;
            var paragraphCountBefore = -1;
            try
            {
                dynamic fp = doc.Paragraphs[paragraphNumber];
                dynamic frEarly = fp.Range;
                int frs = Convert.ToInt32(frEarly.Start);
                int fre = Convert.ToInt32(frEarly.End);
                int maxEarly = Convert.ToInt32(doc.Content.End);
                // Clamp the end to the document content end so that later range arithmetic stays
                // inside the document.
                if (fre > maxEarly)
                {
                    fre = maxEarly;
                }

                // An empty or inverted range, e.g. Start=10 and End=10, leaves nothing to replace,
                // so the method stops before touching the document.
                if (frs < 0 || frs >= fre)
                {
                    message = "公式段范围异常（Start=" + frs + "，End=" + fre + "），未执行包级替换。";
                    return false;
                }

                paragraphCountBefore = Convert.ToInt32(doc.Paragraphs.Count);
                originalXml = Convert.ToString(frEarly.WordOpenXML);
                if (string.IsNullOrEmpty(originalXml))
                {
                    message = "取不到公式段 OpenXML。";
                    return false;
                }

                if (!TryAddTrailingTabToPackage(originalXml, out string newXml, out message))
                {
                    return false;
                }

                // If the helper returns the very same string instance, no edit is made and the
                // call counts as success.
                if (ReferenceEquals(newXml, originalXml))
                {
                    return true;
                }

                var inserted = false;
                try
                {
                    // Inserting at frs puts the modified copy before the original, which stays in
                    // the document until the copy is in place.
                    doc.Range(frs, frs).InsertXML(newXml, 0);
                    inserted = true;
                    // After insertion the paragraph at frs is the new copy, so Next() on it is the
                    // original.
                    dynamic newPara = doc.Range(frs, frs).Paragraphs[1];
                    dynamic originalPara = newPara.Next();
                    if (originalPara == null)
                    {
                        throw new Exception("插入后找不到原段落（Paragraph.Next 为空）。");
                    }

                    int nsInt = Convert.ToInt32(originalPara.Range.Start);
                    int neInt = Convert.ToInt32(originalPara.Range.End);
                    doc.Range(nsInt, neInt).Delete();
                }
                catch (Exception exIn)
                {
                    Diag.Log("WordBridge：后置Tab先插后删失败：" + exIn.Message);
                    // Only remove the copy if the insertion happened; otherwise the document is
                    // unchanged.
                    if (inserted)
                    {
                        try
                        {
                            dynamic newAfterIns = doc.Range(frs, frs).Paragraphs[1];
                            int ins2 = Convert.ToInt32(newAfterIns.Range.Start);
                            int ine2 = Convert.ToInt32(newAfterIns.Range.End);
                            doc.Range(ins2, ine2).Delete();
                            Diag.Log("WordBridge：已删除插入副本，文档回到插入前状态");
                        }
                        catch (Exception exRm)
                        {
                            Diag.Log("WordBridge：删除插入副本失败：" + exRm.Message);
                        }
                    }

                    // Rethrow so the outer catch sets the message and restores from the original
                    // XML.
                    throw;
                }

                // The original was deleted, so paragraphNumber now points at the inserted copy.
                bool formulaOk = HasFormula(doc.Paragraphs[paragraphNumber].Range) && Convert.ToInt32(doc.Paragraphs.Count) == paragraphCountBefore;
                if (!formulaOk)
                {
                    message = "插入公式后分隔 Tab 后公式或段数异常。";
                    RestoreParagraphFromXml(doc, paragraphNumber, originalXml);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                message = "在公式后插入分隔 Tab 失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                try
                {
                    // originalXml is still null only if the failure came before any edit, so there
                    // is nothing to restore.
                    if (!string.IsNullOrEmpty(originalXml))
                    {
                        RestoreParagraphFromXml(doc, paragraphNumber, originalXml);
                    }
                }
                catch (Exception exRb)
                {
                    Diag.Log("WordBridge：分隔 Tab 失败后回滚也失败：" + exRb.Message);
                }

                return false;
            }
        }
    }
}
