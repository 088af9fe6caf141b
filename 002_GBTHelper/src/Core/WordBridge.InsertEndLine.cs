/*
 * Appends an empty paragraph at the end of a Word document, gives it the end-line border, and
 * checks whether it lands on the same page as the paragraph that was last before it. The page of
 * the old last paragraph is read before appending and compared afterward. On a mismatch the new
 * paragraph is shrunk and the page is read again. All work runs inside the EditGate scope, and any
 * exception becomes a false return with an error message.
 */
using System;
using System.IO.Compression;
using System.Collections.Concurrent;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 在文档末尾追加 GB/T 1.1 终结线段落，供"插入终结线"功能调用。
        /// 返回 false 并给出 <paramref name="error"/> 表示插入失败；
        /// 终结线被挤到下一页时通过 <paramref name="warning"/> 提示。
        /// </summary>
        public static bool InsertEndLine(dynamic doc, out string error, out string warning)
        {
            error = null;
            warning = null;

            using (EditGate(doc))
            {
                try
                {
                    // (1) 在末尾追加空段落
                    int beforeCount = (int)doc.Paragraphs.Count;
                    // -1 means the page is unknown. The page check only runs when beforePage > 0,
                    // so an empty document or a failed lookup skips it.
                    int beforePage = -1, afterPage = -1;
                    if (beforeCount > 0)
                    {
                        beforePage = TryGetPageNumber(doc.Paragraphs[beforeCount].Range);
                    }

                    // A negative index means no paragraph was added, so the border step is never
                    // reached.
                    int appended = AppendParagraph(doc, string.Empty, null);

                    if (appended < 0)
                    {
                        error = "无法在文档末尾插入段落。";
                        return false;
                    }

                    // (2) 仅对末尾新段施加终结线
                    ApplyEndLineBorder(doc, appended);

                    var para = doc.Paragraphs[appended];

                    // (3) 检测终结线是否落页；若落页则压缩段前段后并改为固定行距后复查
                    if (beforePage > 0)
                    {
                        afterPage = TryGetPageNumber(para.Range);
                        // A result of 0 or less counts as unknown, not as a page change. For
                        // example, a last element on page 3 with the new paragraph on page 4
                        // triggers compression.
                        if (afterPage > 0 && afterPage != beforePage)
                        {
                            Diag.Log(string.Format(
                                "WordBridge：终结线被挤到第 {0} 页（最后一个要素在第 {1} 页），尝试压缩空段高度",
                                afterPage, beforePage));
                            // A compression failure is only logged, so the recheck still runs on
                            // whatever formatting was applied.
                            try
                            {
                                var p = para.Format;
                                p.SpaceBefore = 0;
                                p.SpaceAfter = 0;
                                p.LineSpacingRule = (int)WdLineSpacing.wdLineSpaceExactly;
                                p.LineSpacing = 12;
                            }
                            catch (Exception ex)
                            {
                                Diag.Log("WordBridge：终结线压缩空段失败：" + ex.Message);
                            }

                            int finalPage = TryGetPageNumber(para.Range);
                            // The line stays inserted even if it is still on another page, so the
                            // method returns true and sets only the warning.
                            if (finalPage > 0 && finalPage != beforePage)
                            {
                                warning = "末页已经排满，终结线被挤到了下一页（GB/T 1.1 不允许另起一面）。请删减末页内容或压缩行距后重新插入。";
                                Diag.Log("WordBridge：" + warning);
                            }
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    error = "插入终结线失败：" + ex.Message;
                    Diag.Log("WordBridge：" + error);
                    return false;
                }
            }
        }
    }
}
