/*
 * Builds a version-prefixed cache key for measured style data and reads one paragraph's indents,
 * spacing and font slots into a StyleFormat. The version prefix means keys written by an older
 * build no longer match after an upgrade.
 */
using System;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 文档公共数据中枢:段落格式预取快照。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// 读过的量度缓存键。
        ///
        /// 测量键带上程序集版本前缀:升级后缓存即失效。
        /// </summary>
        private static string MeasurementKey(string styleName)
        {
            string version = "?";
            try { version = typeof(DocSnapshot).Assembly.GetName().Version.ToString(); }
            catch (Exception ex)
            {
                // 静默忽略：取不到程序集版本时退化为 "?" 无版本键
                Diag.Log("静默忽略 [DocSnapshot.cs:957 取不到版本号就退化为无版本键]：" + ex.Message);
            }
            return version + "|" + styleName;
        }

        /// <summary>
        /// The paragraph is late-bound through dynamic, so a missing or renamed member fails only
        /// at runtime.
        /// </summary>
        private static StyleFormat ReadParagraphFormat(dynamic paragraph)
        {
            StyleFormat result = new StyleFormat();

            /* 读取 5 个段落级缩进/间距属性。 */
            dynamic fmt = paragraph.Range.ParagraphFormat;
            result.FirstLineIndent = DocSnapshot.ToFloat(fmt.FirstLineIndent);
            result.LeftIndent = DocSnapshot.ToFloat(fmt.LeftIndent);
            result.RightIndent = DocSnapshot.ToFloat(fmt.RightIndent);
            result.SpaceBefore = DocSnapshot.ToFloat(fmt.SpaceBefore);
            result.SpaceAfter = DocSnapshot.ToFloat(fmt.SpaceAfter);

            /* 字体槽位批量读取。 */
            DocSnapshot.ReadFontSlots(paragraph.Range.Font, out result.FontAscii, out result.FontFarEast);

            return result;
        }
    }
}
