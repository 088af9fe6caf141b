/*
 * Runs a chosen list of diagnostic steps against the Word host and collects their text output into
 * one file under the LocalAppData GBTHelper export folder. ProbeCapabilities separately reads the
 * host's name, version and path through late-bound access and returns them as readable lines. In
 * RunInteractionLab, every step appends to one shared StringBuilder. A failing step adds an error
 * line and does not stop the steps after it. The file is written once, after the last step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 交互实验室（2026-04-25）：把「看它能不能做到」一次跑完，证据写到 LocalAppData\GBTHelper\export\lab-*.txt。
    ///
    /// 进入方式：环境变量
    ///   GBTHELPER_AUTORUN_LAB=formula,split,landscape   # 只跑指定步骤
    /// </summary>
    internal static partial class InteractionLab
    {
        /// <summary>当前 Word 宿主能力探针：只做只读检测，给 WinForms/LTSC 桌面版本留诊断依据。</summary>
        public static System.Collections.Generic.List<string> ProbeCapabilities()
        {
            // On a null host the list holds just one message; otherwise it always ends with the
            // process-based host name.
            var lines = new System.Collections.Generic.List<string>();
            dynamic app = WordBridge.Application;
            if (app == null)
            {
                lines.Add("无法访问宿主 Application 对象");
                return lines;
            }

            // Late-bound property reads can throw, so a failure becomes one error line and the
            // remaining lines are still produced.
            try
            {
                lines.Add("宿主名称：" + Convert.ToString(app.Name));
                lines.Add("宿主版本：" + Convert.ToString(app.Version));
                lines.Add("可执行文件：" + Convert.ToString(app.Path));
            }
            catch (Exception ex)
            {
                lines.Add("读取宿主信息失败：" + ex.Message);
            }
            lines.Add("进程判断为：" + WordBridge.HostName);
            return lines;
        }

        public static void RunInteractionLab()
        {
            // An unset variable runs six default steps; steps such as annexstyle or stressall run
            // only when named. An empty value yields one empty step, which lands in the
            // unknown-step branch.
            string steps = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_LAB")
                        ?? "formula,split,landscape,notedate,footnote,nobody";

            string outDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                         "GBTHelper", "export");
            // A failed create is only logged, so the steps still run and the final write may then
            // fail too.
            try { Directory.CreateDirectory(outDir); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs:67 Directory.CreateDirectory(outDir) 失败]：" + ex.Message); }

            var sb = new StringBuilder();
            // Matching is case-sensitive after trimming: "formula, split" runs both, while
            // "Formula" is reported as unknown.
            foreach (var raw in steps.Split(','))
            {
                string step = raw.Trim();
                // Catching per step keeps earlier output and lets later steps run, with the
                // failing step's name in the line.
                try
                {
                    switch (step)
                    {
                        case "formula":   LabFormula(sb, outDir); break;
                        case "split":     LabSplit(sb, outDir); break;
                        case "landscape": LabLandscape(sb, outDir); break;
                        case "notedate":  LabNoteStyles(sb, outDir); break;
                        case "footnote":  LabFootnote(sb, outDir); break;
                        case "nobody":    LabNoBody(sb, outDir); break;
                        case "annexstyle":LabAnnexStyle(sb, outDir); break;
                        case "stylematrix": LabStyleMatrix(sb, outDir); break;
                        case "funcmatrix": LabFuncMatrix(sb, outDir); break;
                        case "allbuttons": AllButtonsLab.Run(sb, outDir); break;
                        case "aboutshot": LabAboutShot(sb); break;
                        case "deletepage": LabDeletePage(sb, outDir); break;
                        case "deletetoc": LabDeleteOne(sb, outDir, "toc"); break;
                        case "formulastress": LabFormulaStress(sb, outDir); break;
                        case "tabprobe":  LabTabProbe(sb, outDir); break;
                        case "stressall": LabStressAll(sb, outDir); break;
                        default: sb.AppendLine("未知实验步骤: " + step); break;
                    }
                }
                catch (Exception ex)
                {
                    sb.AppendLine("[" + step + "] 异常: " + ex.Message);
                }
            }
            // Each run overwrites lab-last.txt, written as UTF-8 without a BOM; a write failure is
            // only logged.
            try { File.WriteAllText(Path.Combine(outDir, "lab-last.txt"), sb.ToString(), new UTF8Encoding(false)); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs:97 写不出证据文件时至少日志里有]：" + ex.Message); }
            // This is logged even when the evidence file could not be written.
            Diag.Log("InteractionLab：交互实验室完成");
        }
    }
}
