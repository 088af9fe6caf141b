/*
 * Reports whether a table is a floating cover-layout table: its rows must wrap text, it must start
 * in section 1, and FirstSectionIsCoverLayout must accept the document; a null argument, a failed
 * check, or an exception while reading the wrap or section property gives false.
 */
using System;
using System.IO.Compression;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 判断文档起始区域内的某个表格是否是「贴图式封面版式表」。
        /// 识别条件需同时满足：
        ///   1. 表格行设置了浮动文本环绕（WrapAroundText != 0）；
        ///   2. 表格位于文档第 1 节；
        ///   3. 第 1 节本身被判定为封面版式。
        /// </summary>
        internal static bool IsCoverLayoutTable(dynamic doc, dynamic table)
        {
            if (doc == null || table == null) return false;

            // 仅浮动（文字环绕）表才可能是封面版式表
            bool isFloating = false;
            try
            {
                // A nonzero WrapAroundText means the rows float; if reading it throws, isFloating
                // stays false and the table is treated as inline.
                isFloating = (int)table.Rows.WrapAroundText != 0;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [WordBridge.cs:6734 合并单元格时取不到，按流内表处理]：" + ex.Message);
            }
            if (!isFloating)
                return false;

            // 仅检查表格所在节（Section 1）是否是封面节
            bool inFirstSection = false;
            try
            {
                // The table's range reports Index 1 only when it starts in the document's first
                // section.
                inFirstSection = (int)table.Range.Sections[1].Index == 1;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [WordBridge.cs:6742 取不到节信息时按非封面处理]：" + ex.Message);
            }
            if (!inFirstSection)
                return false;

            return (bool)FirstSectionIsCoverLayout(doc);
        }
    }
}
