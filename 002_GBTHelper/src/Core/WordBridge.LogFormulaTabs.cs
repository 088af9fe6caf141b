/*
 * Logs formula-paragraph tab-stop layout numbers and clears a style's custom tab stops in Word
 * documents. LogFormulaTabs swallows any exception, so a logging failure never reaches the caller.
 * TryClearStyleTabStops uses a shared static set to attempt each document-name and style pair at
 * most once per process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>兜底诊断：记录公式段落制表位的计算参数（版心、右缘位、2/3 位、公式宽、行数）及段落文本摘要。</summary>
        private static void LogFormulaTabs(dynamic doc, int paragraphNumber, dynamic para,
            double width, double rightPos, double midPos, double fw, bool centerFits, bool blankFits)
        {
            try
            {
                string text = Convert.ToString(para.Range.Text) ?? string.Empty;
                // Drops carriage returns and writes tabs as a literal \t so the log entry stays on
                // one line.
                text = text.Replace("\r", "").Replace("\t", "\\t");
                // Caps the preview at 36 characters: a 50-character text becomes its first 36 plus
                // an ellipsis, 37 in all.
                if (text.Length > 36) text = text.Substring(0, 36) + "…";
                Diag.Log("WordBridge[公式制表位·兜底] 段" + paragraphNumber + " 版心=" + width.ToString("F1")
                    + " 右缘位=" + rightPos.ToString("F1") + " 2/3位=" + midPos.ToString("F1")
                    + " 公式宽=" + fw.ToString("F1") + " 居中=" + centerFits + " 留白=" + blankFits
                    + " 行数=" + WordBridge.FormulaLineCount(doc, paragraphNumber) + " 文本=" + text);
            }
            catch { }
        }

        /// <summary>
        /// 已尝试清理样式级制表位的「文档名|样式名」集合；同一文档的同一样式在本进程内只尝试一次。
        /// </summary>
        private static readonly HashSet<string> StyleTabCleanupAttempted =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// 清除指定样式的自定义制表位（doc.Styles[styleName].TabStops.ClearAll()）。
        /// 已尝试过的样式直接返回 true；清理失败时记录日志并返回 false。
        /// </summary>
        private static bool TryClearStyleTabStops(dynamic doc, string styleName)
        {
            string dedupKey = Convert.ToString(doc.Name) + "|" + styleName;
            // HashSet.Add returns false for a key already present, so every repeat returns true
            // without retrying, even when the first attempt failed.
            if (!StyleTabCleanupAttempted.Add(dedupKey))
                return true;
            try
            {
                object style = doc.Styles[styleName];
                // Reads the TabStops property by reflection on the style object.
                object tabs = style.GetType().InvokeMember("TabStops", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, style, null);
                tabs.GetType().InvokeMember("ClearAll", BindingFlags.InvokeMethod, null, tabs, null);
                Diag.Log("WordBridge：已清「" + styleName + "」样式级制表位");
                return true;
            }
            catch (Exception ex)
            {
                // The key is already in the set, so after this false later calls return true.
                Diag.Log("WordBridge：清「" + styleName + "」样式级制表位失败（段落级制表位仍按版心重设，继续）：" + ex.Message);
                return false;
            }
        }
    }
}
