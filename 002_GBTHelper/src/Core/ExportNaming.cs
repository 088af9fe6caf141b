/*
 * Builds a timestamped export path in the export folder from a source name, a suffix and an
 * extension.
 */
using System;
using System.IO;

namespace GBTHelper.Core
{
    /// <summary>
    /// 导出文件名。每次生成都带时间戳，
    /// 而且统一收在导出目录里，旧的审查稿不会散在用户文件夹。
    /// </summary>
    internal static class ExportNaming
    {
        public static string Build(string sourceFileName, string suffix, string extension)
        {
            // For example, "Report.docx" with suffix "review" and ".docx" gives
            // Report_review_yyyyMMdd_HHmmss.docx.
            string stem = Path.GetFileNameWithoutExtension(string.IsNullOrEmpty(sourceFileName) ? "未命名文档" : sourceFileName);
            string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            return Path.Combine(AppPaths.ExportDir, stem + "_" + suffix + "_" + stamp + extension);
        }
    }
}
