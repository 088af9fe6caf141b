/*
 * Rebuilds a Word header or footer story so it shows the document number through a STYLEREF field
 * on the GBalritro_文件编号 style, left-aligned for even pages and right-aligned otherwise, in 10.5 pt
 * 黑体. It returns without changes when that style isn't reported in use, and every failure is
 * logged through Diag.Log rather than thrown.
 */
using System;
using System.Drawing;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void WriteStandardHeader(dynamic story, bool evenPage)
        {
            try
            {
                // 找样式表里的「文件编号」样式——它就是 GBalritro_文件编号。
                bool styleExists = false;
                // If the lookup throws, styleExists stays false and the method returns below.
                try { styleExists = Convert.ToBoolean(story.Application.ActiveDocument.Styles["GBalritro_文件编号"].InUse); }
                catch (Exception ex) { Diag.Log("WordBridge：兜底书眉查文件编号样式失败：" + ex.Message); }
                if (!styleExists)
                {
                    Diag.Log("WordBridge：文档里没有「文件编号」段，跳过兜底书眉（避免 STYLEREF 红字）");
                    return;
                }

                // 清空书眉区里的所有旧内容
                story.Range.Text = string.Empty;

                // 在首段开头放上文件编号域
                dynamic r = story.Range.Paragraphs[1].Range.Duplicate;
                // 1 is wdCollapseStart, so the field is inserted at the start of the emptied first
                // paragraph.
                r.Collapse(1);

                // 用 STYLEREF 域按标准条款引用「文件编号」样式段（与模板原生域同形），
                // MERGEFORMAT 让书眉文本继承紧邻格式（黑体 5 号）；域结果与可读文本只一份。
                r.Fields.Add(r, -1, "STYLEREF  GBalritro_文件编号  \\* MERGEFORMAT", false);

                story.Range.ParagraphFormat.Alignment = evenPage ? 0 : 2; // 偶数页靠左 / 其他靠右

                // 强制黑体 + 5 号（10.5pt）
                try
                {
                    // Set after the field is added, so the field result also takes this font.
                    story.Range.Font.Name = "黑体";
                    story.Range.Font.Size = 10.5f;
                }
                catch (Exception e) { Diag.Log("WordBridge：兜底书眉字体设置失败（沿用模板）：" + e.Message); }

                // 刷新书眉区里的域
                try { story.Range.Fields.Update(); }
                catch (Exception e) { Diag.Log("WordBridge：兜底书眉域刷新延迟（按 F9 生效）：" + e.Message); }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller carries on.
                Diag.Log("WordBridge：按标准重建书眉失败：" + ex.Message);
            }
        }
    }
}
