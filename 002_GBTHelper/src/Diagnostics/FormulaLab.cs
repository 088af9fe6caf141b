/*
 * Runs formula-numbering regression scenarios in a fixed order against the live Word host and
 * reports a pass/fail tally. Run starts a fresh log buffer and returns early if no host
 * application is available. The summary reads the shared pass and fail counters after the last
 * scenario, and is also written to disk when an output path is set.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using WordApp = Microsoft.Office.Interop.Word.Application;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static int _pass, _fail;
        private static StringBuilder _log;

        public static void Run()
        {
            _log = new StringBuilder();
            dynamic app = WordBridge.Application;
            if (app == null)
            {
                Diag.Log("FormulaLab：无法访问宿主 Application");
                return;
            }
            Diag.Log("FormulaLab：开始公式编号实机回归");
            // Zero turns off Word alerts for the run; a failure here is only logged, so the
            // scenarios still run.
            try { app.DisplayAlerts = 0; } catch (System.Exception ex) { Diag.Log("静默忽略 [FormulaLab.cs:42 app.DisplayAlerts 失败]：" + ex.Message); }

            ScenarioDisplayFormula(app);
            ScenarioTextFormula(app);
            ScenarioPictureFormula(app);
            ScenarioNeighbor(app);
            ScenarioIdempotent(app);
            ScenarioCrossReference(app);
            ScenarioAnnexCrossReference(app);
            ScenarioBlankFormulaSkipped(app);
            ScenarioCrossReferenceRenumber(app);
            ScenarioInlineFormulaGuard(app);
            ScenarioLongFormulaNoWrap(app);

            string summary = "FormulaLab：PASS " + _pass + " / FAIL " + _fail;
            Log(summary);
            Diag.Log(summary);
            string out_path = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (!string.IsNullOrEmpty(out_path))
            {
                try { System.IO.File.WriteAllText(out_path, _log.ToString(), Encoding.UTF8);
                    // Written after the log, the .done file holds the tally as pass/fail, for
                    // example 10/1.
                    System.IO.File.WriteAllText(out_path + ".done", _pass + "/" + _fail, Encoding.UTF8); }
                catch (System.Exception ex) { Diag.Log("FormulaLab：结果写盘失败：" + ex.Message); }
            }
        }
    }
}
