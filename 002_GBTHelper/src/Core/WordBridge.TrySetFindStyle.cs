/*
 * Configures Word Find objects for style-based searching, recognises numbered heading styles by
 * name, and normalizes numbering indents of those styles in a document. Both normalize methods
 * look styles up through doc.Styles and pass them to NormalizeStyleNumberingIndentCore. Failures
 * are logged or swallowed and reported as false or as a smaller count, never thrown.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
#pragma warning disable 1591

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 为 Find 设置按样式查找（Format=true，Style=样式名）。
        /// </summary>
        private static bool TrySetFindStyle(dynamic find, string styleName)
        {
            try
            {
                // Format is switched on before Style so the search includes formatting; any COM
                // failure here goes to the catch and yields false.
                find.Format = true;
                find.Style = styleName;
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：Find 按样式查找设置失败（" + styleName + "）：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 标准校阅：按样式名判断样式是否为"编号式章节标题"
        /// （章标题、附录章标题，以及正文/引言/附录的一级至五级条标题与无标题）。
        /// </summary>
        public static bool IsNumberedHeadingStyle(string styleName)
        {
            if (string.IsNullOrEmpty(styleName)) return false;
            if (styleName == "GBalritro_章标题" || styleName == "GBalritro_附录章标题") return true;
            var subKinds = new[] { "一级", "二级", "三级", "四级", "五级" };
            var blockTypes = new[] { Prefix, "GBalritro_引言", "GBalritro_附录" };
            // Checks 3 block prefixes × 5 levels × 2 suffixes, so 30 names; for example
            // "GBalritro_附录" + "三级" + "无标题" matches.
            foreach (var type in blockTypes)
                foreach (var sub in subKinds)
                    if (styleName == type + sub + "条标题" || styleName == type + sub + "无标题") return true;
            return false;
        }

        /// <summary>
        /// 标准校阅：批量归一化所有"编号式章节标题"样式的编号层级缩进。
        /// 样式不在本文档时跳过；返回成功修正的样式个数。
        /// </summary>
        public static int NormalizeStandardNumberingIndent(dynamic doc)
        {
            if (doc == null) return 0;
            int fixedCount = 0;
            for (int i = 0; i < NumberedHeadingStyleNameList.Length; i++)
            {
                try
                {
                    // Indexing a style name the document lacks throws, and the per-item catch
                    // skips only that name so the loop continues.
                    dynamic style = doc.Styles[NumberedHeadingStyleNameList[i]];
                    if (NormalizeStyleNumberingIndentCore(style)) fixedCount++;
                }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:313 样式不在本文档：跳过。]：" + ex.Message); }
            }
            // The count covers only styles whose core call returned true, and the summary is
            // logged only when that count is nonzero.
            if (fixedCount > 0)
                Diag.Log("WordBridge：编号缩进归一化，修正 " + fixedCount + " 个样式的编号层级");
            return fixedCount;
        }

        /// <summary>
        /// 标准校阅：按样式名判断是否为"编号式章节标题"样式，如果是则归一化其编号层级缩进。
        /// </summary>
        public static bool NormalizeStyleNumberingIndent(dynamic doc, string styleName)
        {
            // Matching the name first means non-heading styles return false without any COM
            // lookup.
            if (doc == null || string.IsNullOrEmpty(styleName) || !IsNumberedHeadingStyle(styleName)) return false;
            try
            {
                dynamic style = doc.Styles[styleName];
                bool fixedOne = NormalizeStyleNumberingIndentCore(style);
                if (fixedOne) Diag.Log("WordBridge：已归一化「" + styleName + "」的编号层级缩进");
                return fixedOne;
            }
            catch { return false; }
        }
    }
}
