/*
 * Builds a throwaway Word document through WordBridge and checks what happens to annex numbering
 * when an annex is removed. The document gets body text, two annexes that each hold tables and a
 * figure, and one trailing table. Every table caption is then numbered, and the first annex is
 * deleted with SkeletonBuilder. The remaining captions are compared as text, and the end line is
 * inserted and then moved after new content is appended. All results go through Log, and the
 * finally block closes the document without saving before calling Flush.
 */
using System;
using System.Collections.Generic;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 附录重编号实验：造两个附录（各带表、图），编号后删掉第一个附录，
    /// 看原来附录B的表/图是否跟着改成附录A的编号，终结线是否仍在末尾。
    /// </summary>
    internal static partial class AnnexRenumberLab
    {
        /// <summary>
        /// Word's wdStory unit, so EndKey jumps the selection to the end of the main text.
        /// </summary>
        private const int WdStory = 6;
        /// <summary>
        /// Word's wdDoNotSaveChanges, so Close discards the test document.
        /// </summary>
        private const int WdDoNotSaveChanges = 0;

        public static void Run()
        {
            dynamic app = WordBridge.Application;
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                int styleCount = 0;
                string styleMessage = null;
                WordBridge.EnsureStandardStyles(doc, true, out styleCount, out styleMessage);
                // Everything below is typed at the selection, so it must start at the end of the
                // new document.
                app.Selection.EndKey(WdStory);

                Prose(app, "本文件规定了×××的试验方法。", "GBalritro_标准正文");
                AddTable(app);
                AddFigure(app);

                // An empty paragraph in the annex-mark style opens the first annex, followed by
                // its category line and title.
                Prose(app, string.Empty, "GBalritro_附录标识");
                Prose(app, "规范性", "GBalritro_附录前");
                Prose(app, "附录甲的试验方法", "GBalritro_附录标题");
                AddTable(app);
                Prose(app, "第二张表见表。", "GBalritro_标准正文");
                AddTable(app);
                AddFigure(app);

                Prose(app, string.Empty, "GBalritro_附录标识");
                Prose(app, "资料性", "GBalritro_附录前");
                Prose(app, "附录乙的试验方法", "GBalritro_附录标题");
                AddTable(app);
                Prose(app, "第二张表见表。", "GBalritro_标准正文");
                AddTable(app);
                AddFigure(app);

                app.Selection.TypeParagraph();
                AddTable(app);

                // The count is read once from the document, so it covers all six tables added
                // above.
                int tableCount = (int)doc.Tables.Count;
                for (int tableIndex = 1; tableIndex <= tableCount; tableIndex++)
                {
                    dynamic table = doc.Tables[tableIndex];
                    // NumberTableCaption takes no table argument, so selecting the table first is
                    // what tells it which table to number.
                    table.Range.Select();
                    string numberError;
                    bool numbered = WordBridge.NumberTableCaption(out numberError);
                    // Counting the paragraphs from the document start to the table start gives the
                    // index of the paragraph right before the table. For example, if four
                    // paragraphs precede the table, paragraph 4 receives the title text.
                    int captionParagraph = (int)doc.Range(0, (int)table.Range.Start).Paragraphs.Count;
                    if (numbered)
                    {
                        WordBridge.SetParagraphText(doc, captionParagraph, "试验方法");
                    }
                    else
                    {
                        Log("第 " + tableIndex.ToString() + " 张表编号失败：" + numberError);
                    }
                }

                Log("编号完成：" + DumpCaptions(doc));

                List<SkeletonBuilder.AnnexMarkInfo> annexes = SkeletonBuilder.ListAnnexMarks(doc);
                Log("附录清单：" + annexes.Count.ToString() + " 个（" + DumpLetters(annexes) + "）");
                // With fewer than two annexes, deleting the first would not test renumbering.
                // Returning here still runs the finally block, so the document is closed.
                if (annexes.Count < 2)
                {
                    Log("用例前提不成立：没造出两个附录");
                    return;
                }

                DumpOutline(doc, "删除前结构");
                int firstAnnexIndex = annexes[0].Index;
                string deleteMessage = null;
                // DeleteAnnexPage takes the Index value reported by ListAnnexMarks, not the annex
                // letter.
                bool deleted = SkeletonBuilder.DeleteAnnexPage(doc, firstAnnexIndex, out deleteMessage);
                Log("删第一个附录：ok=" + deleted.ToString() + "  " + deleteMessage);

                // The list is read again because the earlier entries describe the document before
                // the deletion.
                annexes = SkeletonBuilder.ListAnnexMarks(doc);
                Log("删除后附录：" + annexes.Count.ToString() + " 个（" + DumpLetters(annexes) + "）");
                Log("删除后表题：" + DumpCaptions(doc));

                string captions = DumpCaptions(doc);
                // The pass test is plain text matching: A.1 and A.2 tables and an A.1 figure must
                // exist, and no B-numbered table or figure may remain.
                bool renumbered = captions.Contains("表A.1") && captions.Contains("表A.2") && captions.Contains("图A.1")
                                  && !captions.Contains("表B.") && !captions.Contains("图B.");

                string endLineText = null;
                string endLineMessage = null;
                bool endLineInserted = WordBridge.InsertEndLine(doc, out endLineText, out endLineMessage);
                int endLinePosition = WordBridge.FindEndLineParagraph(doc);
                int paragraphCount = (int)doc.Paragraphs.Count;
                Log("插终结线：ok=" + endLineInserted.ToString() + " 位置=" + endLinePosition.ToString() + " / 共 " + paragraphCount.ToString() + " 段");

                // A paragraph appended after the end line simulates content added later. It pushes
                // the end line off the last paragraph so that MoveEndLineToEnd has something to
                // fix.
                doc.Content.InsertParagraphAfter();
                WordBridge.SetParagraphText(doc, (int)doc.Paragraphs.Count, "新加的附录内容");
                int endLineMoved = WordBridge.MoveEndLineToEnd(doc) ? 1 : 0;
                int newEndLinePosition = WordBridge.FindEndLineParagraph(doc);
                int newParagraphCount = (int)doc.Paragraphs.Count;
                Log("追加内容后：终结线移动=" + endLineMoved.ToString() + " 新位置=" + newEndLinePosition.ToString() + " / 共 " + newParagraphCount.ToString() + " 段"
                    + (newEndLinePosition == newParagraphCount ? "（在最后一段）" : "（不在末尾！）"));

                Log(renumbered
                    ? "判据：原来附录B的表/图已改成 表A.1 / 表A.2 / 图A.1 —— 通过"
                    : "判据：原来附录B的表没有跟着改 —— 不通过");
            }
            catch (Exception ex)
            {
                Log("实验异常：" + ex.Message);
            }
            finally
            {
                // The nested try keeps a failing Close from skipping Flush.
                try
                {
                    if (doc != null)
                    {
                        doc.Close(WdDoNotSaveChanges);
                    }
                }
                catch (Exception closeEx)
                {
                    Log("关文档失败：" + closeEx.Message);
                }
                Flush();
            }
        }
    }
}
