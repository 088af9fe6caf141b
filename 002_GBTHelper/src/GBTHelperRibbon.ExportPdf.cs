/*
 * When an environment variable names a PDF path, exports the given document there, trying
 * ExportAsFixedFormat twice and then SaveAs2 as a last resort, and logs every outcome through
 * Diag.Log. Before each ExportAsFixedFormat attempt, TryDeleteFile removes any existing file at
 * that path and only logs its own failures.
 */
using System;
using System.IO;
using Microsoft.Office.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// 仅供启动自动化测试使用的 PDF 导出钩子：仅当环境变量 GBTHELPER_AUTORUN_PDF
        /// 设为某个 PDF 路径时生效，将当前文档导出到该路径。
        /// 正常用户使用时该环境变量不存在，本方法直接跳过、对插件功能无任何影响。
        /// </summary>
        private static void ExportPdf(object doc, string label)
        {
            string path = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_PDF");
            // A missing or empty variable ends the call with no file access and no logging.
            if (string.IsNullOrEmpty(path)) return;
            // 先清掉旧 PDF，避免向同一路径写新文件时遇到“文件正在被使用”的 IO 错误。
            TryDeleteFile(path);
            try
            {
                // 17 = wdExportFormatPDF
                ((dynamic)doc).ExportAsFixedFormat(path, 17, false);
                Diag.Log("AutoRun：" + label + " 已导出 PDF " + path);
            }
            catch (Exception ex)
            {
                Diag.Log("AutoRun：导出 PDF 失败（" + ex.Message + "），清理后重试一次");
                // 先清掉残留文件，稍等片刻再试一次。
                TryDeleteFile(path);
                // Waits half a second before a second attempt that is identical to the first.
                System.Threading.Thread.Sleep(500);
                try
                {
                    ((dynamic)doc).ExportAsFixedFormat(path, 17, false);
                    Diag.Log("AutoRun：" + label + " 已导出 PDF（重试成功）" + path);
                }
                catch (Exception ex2)
                {
                    Diag.Log("AutoRun：重试导出 PDF 仍失败：" + ex2.Message);
                    // 最终兜底：改用 SaveAs2 写 PDF（17 = wdFormatPDF）
                    try
                    {
                        ((dynamic)doc).SaveAs2(path, 17);
                        Diag.Log("AutoRun：" + label + " 已另存为 PDF " + path);
                    }
                    catch (Exception ex3)
                    {
                        // This last failure is only logged, so the method never throws and the
                        // caller carries on.
                        Diag.Log("AutoRun：另存 PDF 也失败：" + ex3.Message);
                    }
                }
            }
        }

        private static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // Resetting attributes first lets a read-only file be deleted, since
                    // File.Delete throws on read-only files.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // The error is swallowed, so the export is still attempted and may fail on the
                // leftover file.
                Diag.Log("AutoRun：清理旧文件 " + path + " 失败（" + ex.Message + "）");
            }
        }
    }
}
