/*
 * Keeps a one-shot plan naming a document and paragraph for formula layout, which a later call
 * consumes only when the paragraph matches. Also sets tab stops and counts a paragraph's lines
 * through Word statistics.
 */
using System;

// 文件作用：WordBridge —— 通过 dynamic 调用桥接 Word COM 对象。
namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void MarkFormulaLayoutPlanned(dynamic doc, int paragraphNumber)
        {
            try { _plannedLayoutDoc = Convert.ToString(doc.Name); }
            catch { _plannedLayoutDoc = null; }
            _plannedLayoutPara = paragraphNumber;
        }

        private static bool TryConsumeFormulaLayoutPlan(dynamic doc, int paragraphNumber)
        {
            // A paragraph mismatch returns false and leaves the plan in place for a later call.
            if (_plannedLayoutPara != paragraphNumber)
                return false;

            string currentDoc = null;
            try { currentDoc = Convert.ToString(doc.Name); }
            catch { }

            // If either name could not be read, the check counts as a match. For example, planned
            // "A"/5 and consumed "B"/5 gives false.
            bool ok = _plannedLayoutDoc == null || currentDoc == null ||
                      string.Equals(_plannedLayoutDoc, currentDoc, StringComparison.Ordinal);
            // Once the paragraph matches, the plan is cleared whether or not the names agreed.
            _plannedLayoutPara = -1;
            _plannedLayoutDoc = null;
            return ok;
        }

        /// <summary>
        /// 左对齐：清除所有继承的制表站，设置到右端的制表站
        /// </summary>
        private static void ApplyLeftAlignment(dynamic tabs, double rightPos)
        {
            // ClearAll runs first so inherited stops cannot sit before the two added stops.
            tabs.ClearAll();
            tabs.Add(0.5, 0, 0);
            tabs.Add(rightPos, 2, 5);
        }

        /// <summary>
        /// 公式段落的行数（1=单行，>=2=多行）。失败返回 -1。
        /// </summary>
        private static int FormulaLineCount(dynamic doc, int paragraphNumber)
        {
            try
            {
                const int wdStatisticLines = 1;
                return Convert.ToInt32(doc.Paragraphs[paragraphNumber].Range
                    .ComputeStatistics(wdStatisticLines));
            }
            catch
            {
                // -1 marks a failure and cannot be confused with a real count, which is at least
                // 1.
                return -1;
            }
        }
    }
}
