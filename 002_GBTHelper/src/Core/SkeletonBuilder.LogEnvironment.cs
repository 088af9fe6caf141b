/*
 * Writes one diagnostic log line with the document's protection state and its paragraph, section,
 * content-control and form-field counts, using late-bound access so that any failure is logged
 * rather than thrown.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void LogEnvironment(object doc)
        {
            try
            {
                // Stays "?" when reading the content-control count fails, so the other counts are
                // still logged.
                string sects = "?";
                try { sects = Convert.ToString(((dynamic)doc).ContentControls.Count); }
                catch (Exception e) { Diag.Log("静默忽略 [SkeletonBuilder.cs:259 部分宿主（WPS）不提供内容控件集合]：" + e.Message); }
                Diag.Log(string.Format("SkeletonBuilder：文档状态 —— 保护={0}，段落={1}，节={2}，内容控件={3}，窗体域={4}", WordBridge.DescribeProtection((dynamic)doc), Convert.ToString(((dynamic)doc).Paragraphs.Count), Convert.ToString(((dynamic)doc).Sections.Count), sects, Convert.ToString(((dynamic)doc).FormFields.Count)));
            }
            catch (Exception e) { Diag.Log("SkeletonBuilder：探测文档状态失败：" + e.Message); }
        }

    }
}
