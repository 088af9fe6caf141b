using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// COM（Word.Document / Word.Table / Word.Range 等）走后期绑定 + 动态解析。
    /// Office.Interop 托管程序集里的 Table/Range/Paragraph 类型碎片化，直接静态强转
    /// 很容易因“无法强制转换”而崩溃（各维度扫描全线瘫痪的常见原因）。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// Tidies one table's caption. Every outcome is reported: a missing caption or a format
        /// failure goes to skipped and stops the method, and success goes to done.
        /// </summary>
        private static void FixTableCaptionForTable(dynamic doc, dynamic table, bool annex, List<string> done, List<string> skipped)
        {
            int captionPara = 0;
            string num = null, text = null;
            bool autoNum = false;
            if (!TryGetTableCaption(doc, table, out captionPara, out text, out num, out autoNum))
            {
                skipped.Add("未找到表题（GB/T 1.1 宜有表题）");
                return;
            }
            bool isCont = IsContinuationCaption(text);
            string captionNo, captionTitle;
            string norm = NormalizeTableCaption(text, isCont, out captionNo, out captionTitle);
            // Auto-numbering is re-applied only when the caption already carried one of the two
            // named numbering styles, and never for continued-table captions.
            bool reapplyAutoNum = autoNum && !isCont
                && (num == "GBalritro_正文表标题" || num == "GBalritro_附录表标题");
            // If no number was parsed from a non-continued caption, the automatic number is forced
            // back so the caption is never left unnumbered.
            if (string.IsNullOrEmpty(captionNo) && !isCont) reapplyAutoNum = true;
            string cfgErr = null;
            if (!ApplyTableCaptionFormat(doc, captionPara, norm, isCont, annex, reapplyAutoNum, out cfgErr))
            {
                skipped.Add("表题格式" + (string.IsNullOrEmpty(cfgErr) ? string.Empty : "（" + cfgErr + "）"));
                return;
            }
            done.Add(isCont ? "续表题（编号 + 表题 +（续），五号宋体）" : (annex ? "附录表题样式（五号黑体）" : "正文表题样式（五号黑体）"));
            if (string.IsNullOrEmpty(captionNo) && !isCont)
            {
                skipped.Add("表题未识别出编号，已保留自动编号，请核对");
            }
            // This runs only after formatting succeeds.
            ReclaimSpuriousCaptionNumbers(doc, captionPara, table, done);
        }
    }
}
