/*
 * Collects the lab's report lines in a shared static list and mirrors each one into the Diag log
 * with a prefix. Flush writes everything gathered so far to the file named by
 * GBTHELPER_AUTORUN_OUT, then writes a ".done" marker beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using word = Microsoft.Office.Interop.Word;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 附录编号链的源文内核复测（同一后台实例内，直接开临时文档做各档改写、
    /// 不保存、不关文档；最后统一还原自动更正）：
    ///   1) 标记-only 档③可否修好的纯内核实测（保底档攻关：
    ///      多级列表内置 ListGallery.ListTemplate.Name 取写入值/原文件名）；
    ///   2) 借题目编号的更稳插入 API（带引用 RefType=原始码、GetReferenceFormat
    ///      、不传值）是否可行、与现有的差异；
    ///   3) 短文档上逐步外推追加、逐步相位/域码盘点，趋近「长」角度；
    ///   4) 「应用自动编号」刻成定值域结果（取 .Result 写回、必要时删 REF）对
    ///      追加的作用（档③″）。
    /// 手测：
    ///   powershell -File tools\build.ps1 -DiagAnnexRenumber
    /// </summary>
    internal static partial class AnnexRenumberLab
    {
        private static readonly List<string> Lines = new List<string>();

        private static void Log(string line)
        {
            Lines.Add(line);
            Diag.Log("DIAG annexnum：" + line);
        }

        /// <summary>写报告到与 DIAG.txt 同名的 -out 文件（build.ps1
        /// AutorunOut 机制），UTF-8。</summary>
        private static void Flush()
        {
            try
            {
                string path = System.Environment.GetEnvironmentVariable(
                    "GBTHELPER_AUTORUN_OUT");
                // With no output path set, nothing is written, and the lines survive only in the
                // Diag log.
                if (string.IsNullOrEmpty(path)) return;
                System.IO.File.WriteAllText(path, string.Join("\r\n",
                    Lines.ToArray()), System.Text.Encoding.UTF8);
                // The marker is written after the report, so its presence means the report file is
                // already complete.
                System.IO.File.WriteAllText(path + ".done", "ok",
                    System.Text.Encoding.UTF8);
            }
            catch (System.Exception e)
            {
                // Write errors are swallowed here, so a failed report shows up only in the Diag
                // log.
                Diag.Log("AnnexRenumberLab：写报告失败：" + e.Message);
            }
        }
    }
}
