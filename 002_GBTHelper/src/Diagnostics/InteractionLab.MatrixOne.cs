/*
 * Runs one cell of a style-interaction test in Word by creating a labelled test paragraph, either
 * just before the paragraph found by that style name or at the end of the document. It then
 * selects the paragraph whole or without its paragraph mark, applies the requested style through
 * WordBridge, and reads back the resulting style name and list-number text into one report line.
 * Any exception becomes a report line rather than propagating.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
    /// <summary>
    /// 交互上下文矩阵。在不同的插入点上下文（正文区 / 文末）插入测试段并套用样式，
    /// 把实际出来的【样式名 + 编号文本】记录下来。
    /// </summary>
    internal static partial class InteractionLab {
        private static void MatrixOne(StringBuilder report, dynamic doc,
                                      string styleName, string label, bool needNumber,
                                      bool bodyMode, bool textSelection = false) {
            try {
                dynamic app = WordBridge.Application;
                dynamic sel = app.Selection;
                dynamic para;
                if (bodyMode) {
                    int marker = WordBridge.FindParagraphByStyleName(doc, "GBalritro_附录标识");
                    if (marker <= 0) {
                        report.AppendLine("   " + label + "：找不到附录标识，无法定位正文区");
                        return;
                    }
                    // 在附录标识段前插入一个测试段
                    doc.Paragraphs[marker].Range.InsertParagraphBefore();
                    // After InsertParagraphBefore the new empty paragraph takes index marker and
                    // the marker paragraph shifts to marker+1, so this reference is the test
                    // paragraph.
                    para = doc.Paragraphs[marker];
                    para.Range.InsertBefore("测试-" + label);
                    // A failure here is only logged, so the test continues with whatever
                    // page-break setting the paragraph has.
                    try { para.ParagraphFormat.PageBreakBefore = 0; }
                    catch (System.Exception ex) { Diag.Log("matrix：清段前分页失败 —— " + ex.Message); }
                    para.Range.Select();
                } else {
                    sel.EndKey(6);                    // wdStory
                    sel.TypeParagraph();
                    sel.TypeText("测试-" + label);    // 非空段
                    para = sel.Paragraphs[1];
                }
                if (textSelection) { var r = para.Range; r.MoveEnd(1, -1); r.Select(); } // 字符级选区（不含段落标记）
                string actualStyle = styleName;
                string error;
                bool ok = WordBridge.ApplyStyleToSelection(styleName, out error, out actualStyle);
                string line;
                if (textSelection) {
                    var range = para.Range;
                    range.MoveEnd(1, -1);
                    // The range is rebuilt here because the selection-time range was local to the
                    // earlier block.
                    int end = Convert.ToInt32(range.End);
                    // For a range ending at 108 this reads characters 107..108, the last text
                    // character before the paragraph mark.
                    string last = Convert.ToString(doc.Range(end - 1, end).Style.NameLocal); // 末字的样式
                    line = Convert.ToString(range.Style.NameLocal) + " / 末字「" + last + "」";
                } else {
                    line = Convert.ToString(para.Style.NameLocal);
                }
                string list = Convert.ToString(para.Range.ListFormat.ListString);
                string note = string.Empty;
                if (!ok) note = "  ✗ " + error;
                else if (needNumber && string.IsNullOrEmpty(list.Trim())) note = "  ✗ 没有编号";
                report.AppendLine("   " + label + "：请求「" + styleName + "」→ 实际「" + line + "」/ 编号「" + list + "」" + note);
            } catch (System.Exception ex) {
                report.AppendLine("   " + label + "：异常 " + ex.Message);
            }
        }
    }
}
