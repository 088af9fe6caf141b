/*
 * Replaces a paragraph's text with today's date plus a suffix, then wraps only the date characters
 * in a Word date content control whose tag depends on the suffix. A second method, run when a
 * document opens, makes drawings visible and attaches the date event hooks. In the main method, a
 * failure in any essential step is logged and returns false, while failures in cosmetic steps are
 * logged and skipped.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>尾部日期控件：把目标段内容换成今天的日期（yyyy-MM-dd）加后缀（发布/实施），再在日期上套日期内容控件。
        /// 插哪个段和插什么后缀都由调用方决定。</summary>
        public static bool BuildDateGroup(dynamic doc, int paragraphNumber, string suffix)
        {
            try
            {
                HookDateEvents(doc);// 进门装日期事件钩子
                dynamic rng = doc.Paragraphs[paragraphNumber].Range;
                // Pulls the range end back one character so the paragraph mark survives the
                // delete. On an empty paragraph this can fail, and the whole paragraph range is
                // used instead.
                try { rng.MoveEnd(Unit: Word.WdUnits.wdCharacter, Count: -1); } catch (Exception e1) { Diag.Log("静默忽略 [WordBridge.cs:7311 空段时无法前移，直接用整段范围]：" + e1.Message); }
                rng.Delete();
                var fmt = DateTime.Today.ToString(DateDisplayFormat, System.Globalization.CultureInfo.InvariantCulture);
                rng.InsertAfter(fmt + " " + (suffix ?? string.Empty));
                int s0;
                try
                {
                    // Re-reads the paragraph start after the rewrite, since the date text is taken
                    // to begin exactly there.
                    s0 = (int)doc.Paragraphs[paragraphNumber].Range.Start;
                }
                catch (Exception e0)
                {
                    Diag.Log("WordBridge：日期行取段落起点失败：" + e0.Message);
                    return false;
                }
                // Covers only fmt.Length characters, so the space and the suffix stay outside the
                // control.
                var dateRange = doc.Range(s0, s0 + fmt.Length);
                var cc = (Word.ContentControl)doc.ContentControls.Add(Word.WdContentControlType.wdContentControlDate, dateRange);
                // Only the exact suffix "实施" gets the ImplDate tag. Any other suffix, including
                // null, gets PublishDate.
                string dTag = string.Equals(suffix, "实施", StringComparison.Ordinal) ? "GBTHelper/ImplDate" : "GBTHelper/PublishDate";
                try { cc.DateDisplayFormat = DateDisplayFormat; }
                catch (Exception e2) { Diag.Log("WordBridge：设置日期显示格式失败（沿用宿主默认格式）：" + e2.Message); }
                try
                {
                    cc.Tag = dTag;
                    cc.Title = (suffix ?? string.Empty) + "日期";
                }
                catch (Exception e3) { Diag.Log("WordBridge：日期控件属性设置部分失败：" + e3.Message); }
                // 日期控件显示不带下划线
                try { cc.Range.Font.Underline = Word.WdUnderline.wdUnderlineNone; } catch (Exception e4) { Diag.Log("静默忽略 [WordBridge.cs:7373 下划线设置失败不影响功能]：" + e4.Message); }
                try
                {
                    string shown = System.Convert.ToString(cc.Range.Text) ?? string.Empty;
                    // The host may reformat the control's shown text, so the trimmed text is
                    // compared with fmt and rewritten if it differs.
                    if (!string.Equals(shown.Trim(), fmt, StringComparison.Ordinal))
                    {
                        cc.Range.Text = fmt;
                        Diag.Log("WordBridge：日期控件显示被宿主改写成「" + shown.Trim() + "」，已按 yyyy-MM-dd 重写");
                    }
                }
                catch (Exception e6) { Diag.Log("静默忽略 [WordBridge.cs:7388 显示值校验失败不影响使用]：" + e6.Message); }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：装日期选择器失败（第 " + paragraphNumber + " 段）：" + ex.Message);
                return false;
            }
        }

        /// <summary>文书开文时调用：先确保绘图可见，再挂日期事件钩子。</summary>
        public static void HookDocumentEvents(dynamic doc)
        {
            try { EnsureDrawingsVisible(doc); }
            catch (Exception ex) { Diag.Log("WordBridge：确保绘图可见失败（不影响编辑）：" + ex.Message); }
            // Runs even when making drawings visible failed.
            HookDateEvents(doc);
        }
    }
}
