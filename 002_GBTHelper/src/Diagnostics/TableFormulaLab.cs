/*
 * Runs six table and formula experiments in a fixed order against the host Word application and
 * tallies their outcomes. Run starts a fresh log, turns off host alerts, calls each experiment,
 * then logs a pass/fail summary and can save the log to disk for an automated runner.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        /// <summary>
        /// Counters shared by the experiments; the summary and the .done file read them.
        /// </summary>
        private static int _pass, _fail;
        private static StringBuilder _log;

        public static void Run()
        {
            _log = new StringBuilder();
            var app = WordBridge.Application;
            if (app == null) { Diag.Log("TableFormulaLab：无法访问宿主 Application"); return; }
            Diag.Log("TableFormulaLab：开始表格与公式真机实验");
            try { app.DisplayAlerts = 0; } catch (Exception ex) { Diag.Log($"静默忽略 [TableFormulaLab.cs:52 app.DisplayAlerts 失败]：{ex.Message}"); }

            // Each experiment has its own try, so an exception is recorded through Fail and the
            // later experiments still run.
            try { T1_FormulaDotSize(app); } catch (Exception ex) { Fail("T1 异常", ex.Message); }
            try { T2_TableNumbering(app); } catch (Exception ex) { Fail("T2 异常", ex.Message); }
            try { T3_TableBorders(app); } catch (Exception ex) { Fail("T3 异常", ex.Message); }
            try { T4_HeaderFont(app); } catch (Exception ex) { Fail("T4 异常", ex.Message); }
            try { T5_GeneratedPageStyle(app); } catch (Exception ex) { Fail("T5 异常", ex.Message); }
            try { T6_CheckOnGeneratedDoc(app); } catch (Exception ex) { Fail("T6 异常", ex.Message); }

            var summary = $"TableFormulaLab：PASS {_pass} / FAIL {_fail}";
            Log(summary);
            Diag.Log(summary);

            var outPath = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (!string.IsNullOrEmpty(outPath))
            {
                try
                {
                    File.WriteAllText(outPath, _log.ToString(), Encoding.UTF8);
                    // The .done marker is written after the log and holds the counts as pass/fail,
                    // for example 5/1.
                    File.WriteAllText(outPath + ".done", $"{_pass}/{_fail}", Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Diag.Log($"TableFormulaLab：结果写盘失败：{ex.Message}");
                }
            }
        }
    }
}
