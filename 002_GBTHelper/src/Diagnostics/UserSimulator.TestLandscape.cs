/*
 * Runs simulated user actions against an open Word document, calling WordBridge insertion commands
 * and appending one success or failure line per attempt to a shared log. Each test first places
 * the cursor, either after a found chapter heading or at the document end, and then calls the
 * insertion, so positioning must come before the call. On failure the line carries the error text
 * returned through the out parameter.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class UserSimulator
    {
        // ---------- 模拟用例 ----------
        private static void TestLandscape(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[10] 横向页面（3 次，分别插在不同章节的正文里，检验页眉页脚/页码还原）：");
            // Each heading is searched in turn; when FindChapterHeading returns zero or less, that
            // attempt falls back to the document end.
            string[] anchors = { "试验方法", "检验规则", "术语" };
            for (int a = 0; a < anchors.Length; a++)
            {
                int anchor = FindChapterHeading(doc, anchors[a]);
                if (anchor > 0)
                {
                    int after = anchor + 1;
                    // A heading that is the last paragraph has no following paragraph to select,
                    // so the cursor goes to the end instead; for example, an anchor of 10 in a
                    // 10-paragraph document.
                    if (anchor < (int)doc.Paragraphs.Count)
                        WordBridge.SelectParagraph(doc, after);
                    else
                        MoveToEnd(doc);
                }
                else
                {
                    MoveToEnd(doc);
                }
                string error;
                bool ok = WordBridge.InsertLandscapeSection(doc, out error);
                log.AppendLine("   · 横页 " + (a + 1) + "（「" + anchors[a] + "」章之后）："
                    + (ok ? "成功" : "失败 —— " + error));
            }
        }
        private static void TestEndLine(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[11] 终结线（3 次）：");
            for (int i = 0; i < 3; i++)
            {
                // Moving to the end on every pass places each end line after the one inserted
                // before it.
                MoveToEnd(doc);
                string error;
                bool ok = WordBridge.InsertEndLine(doc, out error);
                log.AppendLine("   · 终结线 " + (i + 1) + "：" + (ok ? "成功" : "失败 —— " + error));
            }
        }
        private static void TestDateGroup(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[12] 日期输入组（菜单「封面-封面发布日期」同路径）：");
            int anchor = FindChapterHeading(doc, "试验方法");
            // With the heading at paragraph 7, p is 8; without it, p is the last paragraph.
            int p = (anchor > 0) ? anchor + 1 : (int)doc.Paragraphs.Count;
            WordBridge.InsertParagraphBefore(doc, p, "补充实施日期：", "GBalritro_标准正文");
            // The text is inserted before paragraph p, so the new paragraph takes index p and is
            // the one selected here.
            int c = p;
            WordBridge.SelectParagraph(doc, c);
            string error;
            bool ok = WordBridge.BuildDateGroupAtCursor("补充实施", out error);
            log.AppendLine("   · 日期输入组：" + (ok ? "成功" : "失败 —— " + error));
        }
    }
}
