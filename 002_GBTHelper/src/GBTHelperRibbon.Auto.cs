/*
 * Dispatches one automation action, picked by a case-insensitive name, to a lab routine, a
 * diagnostic probe or a document operation, and writes each outcome to Diag.Log. Actions tested
 * before the environment-variable block run without any document, and several return at once.
 * Every later action first opens the file named by GBTHELPER_AUTORUN_SRC when that is set, then
 * waits for a document and works on it. Those actions save the result to the path in
 * GBTHELPER_AUTORUN_OUT when that is set. The insertland probe builds a skeleton when no document
 * is open, inserts a landscape section and then samples cursor, scroll and CPU behaviour.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Office = Microsoft.Office.Core;
using GBTHelper.Core;
using GBTHelper.Rules;
using GBTHelper.Ui;
using GBTHelper.Diagnostics;

namespace GBTHelper
{
    public partial class GBTHelperRibbon
    {
        /// <summary>
        /// The action name is lowered with the invariant culture, so "Icons" and "ICONS" reach the
        /// same branch; a null action throws before any branch runs.
        /// </summary>
        private void RunAutoAction(string action)
        {
            // Only the insertland branch assigns this, as the failure text from
            // SkeletonBuilder.Build.
            string msg;
            string a = action.ToLowerInvariant();
            if (a == "icons")
            {
                // The icon sheet always goes to export/icons.png under AppPaths.Root, and whatever
                // DumpSheet returns is logged.
                string path = System.IO.Path.Combine(AppPaths.Root, "export", "icons.png");
                string r = RibbonIcons.DumpSheet(path);
                Diag.Log("AutoRun：图标对照表 → " + r);
                return;
            }
            if (a == "skeleton")
            {
                RunSkeletonForAutomation();
                return;
            }
            if (a == "about")
            {
                OnAbout(null);
                return;
            }
            if (a == "formula")
            {
                FormulaLab.Run();
                return;
            }
            if (a == "formuladoc")
            {
                FormulaDocLab.Run();
                return;
            }
            if (a == "figureguard")
            {
                FigureGuardLab.Run();
                return;
            }
            if (a == "realdoc")
            {
                RealDocLab.Run();
                return;
            }
            if (a == "annexnum")
            {
                AnnexRenumberLab.Run();
                return;
            }
            if (a == "delpage")
            {
                DeletePageLab.Run();
                return;
            }
            if (a == "tablenum")
            {
                TableNumberLab.Run();
                return;
            }
            if (a == "tableformula")
            {
                TableFormulaLab.Run();
                return;
            }
            if (a == "pagegen")
            {
                PageGenLab.Run();
                return;
            }
            if (a == "toast")
            {
                ToastLab.Run();
                return;
            }
            if (a == "insertland")
            {
                dynamic app = WordBridge.Application;
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    // With no open document, a skeleton is built from the first template in
                    // TemplateLibrary.All, and the active document is read again so the probe has
                    // a document to work on.
                    var sk = SkeletonBuilder.Build(TemplateLibrary.All[0], out msg);
                    doc = WordBridge.ActiveDocument();
                    Diag.Log("DIAG insertland：底稿 = 新骨架（" + (sk != null ? "成功" : msg)
                        + "），页数=" + (doc == null ? 0 : (int)doc.ComputeStatistics(2)));
                    if (doc != null)
                    {
                        try
                        {
                            // Moves the selection to page 5 before inserting; a failed jump is
                            // only logged, so the probe still runs.
                            app.Selection.GoTo(1, 1, 5);
                        }
                        catch (Exception e3)
                        {
                            Diag.Log("DIAG insertland：跳页失败：" + e3.Message);
                        }
                    }
                }
                // Still null here means the skeleton build also left no active document.
                if (doc == null)
                {
                    Diag.Log("DIAG insertland：没有打开的文档");
                    return;
                }
                try
                {
                    // Finds the first section whose orientation is 1, which the log labels
                    // landscape, and reports the style, paragraph count and first-line indent of
                    // its first paragraph; 0 means no such section.
                    int firstStyled = 0;
                    for (int i = 1; i <= (int)doc.Sections.Count; i++)
                    {
                        if (Convert.ToInt32(doc.Sections[i].PageSetup.Orientation) == 1) { firstStyled = i; break; }
                    }
                    if (firstStyled > 0)
                    {
                        dynamic got = doc.Sections[firstStyled].Range.Paragraphs[1];
                        Diag.Log("DIAG insertland：横排节首段样式="
                            + Convert.ToString(got.Style.NameLocal) + " 段数=" + (int)doc.Sections[firstStyled].Range.Paragraphs.Count
                            + " 首行缩进=" + got.Format.FirstLineIndent);
                    }
                }
                catch (Exception e2) { Diag.Log("DIAG insertland：读样式失败：" + e2.Message); }
                // The tick counter is read before and after the insert, so the log can split
                // selection events into those raised by the insert and those raised during the
                // wait that follows.
                int t0 = WordBridge.SelectionChangeTicks;
                bool ok = WordBridge.InsertLandscapeSection(doc, out string op);
                int t1 = WordBridge.SelectionChangeTicks;
                // prevR and s0 start at -1, so the first sample only sets a baseline and counts no
                // move or scroll.
                int prevR = -1, moves = 0;
                int s0 = -1, fastScrolls = 0;
                TimeSpan cpu0 = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
                var rq = new System.Text.StringBuilder();
                // 25 samples 160 ms apart give the 4 seconds of idle time named in the log; CPU
                // time used by the process over that span is measured from cpu0.
                for (int wait = 0; wait < 25; wait++)
                {
                    System.Threading.Thread.Sleep(160);
                    int r1;
                    // If the selection can no longer be read, sampling stops early and the counts
                    // so far are logged.
                    try { r1 = (int)app.Selection.Start; } catch { break; }
                    // Each change of the selection start counts as one move; pairs such as
                    // "120→130 " are added to the trail only while it is under 300 characters, so
                    // the log line stays bounded.
                    if (prevR >= 0 && r1 != prevR) { moves++; if (rq.Length < 300) rq.Append(prevR + "→" + r1 + " "); }
                    prevR = r1;
                    try { int r2 = (int)app.ActiveWindow.ScrollY; if (s0 >= 0 && r2 != s0) fastScrolls++; s0 = r2; }
                    catch { }
                }
                int endPage = 0, endPages = 0;
                double dtc = (System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu0).TotalSeconds;
                // The page count is read once before and once after Repaginate, so the log shows
                // whether forced repagination changes it; a failed read leaves 0.
                try { endPage = (int)doc.ComputeStatistics(2); } catch { }
                try { doc.Repaginate(); endPages = (int)doc.ComputeStatistics(2); } catch { }
                Diag.Log("DIAG insertland：ok=" + ok + " msg=" + op + " 插入点自己变了=" + moves + "次 轨迹=" + rq
                         + " 选区事件=" + (t1 - t0) + "+" + (WordBridge.SelectionChangeTicks - t1)
                         + " 视图滚动=" + fastScrolls + "次 空转4秒CPU=" + dtc.ToString("0.00")
                         + "秒 页数=" + endPage + "→" + endPages);
                // Records the page of the first landscape section and of the first portrait
                // section, then measures CPU for 4 seconds with the cursor on each, and again with
                // the window minimized on the landscape page.
                try
                {
                    int landPage = 0, portPage = 0;
                    for (int i = 1; i <= (int)doc.Sections.Count; i++)
                    {
                        dynamic sec = doc.Sections[i];
                        // Information(1) on the section range gives the page number that is stored
                        // and later used as the GoTo target.
                        int page = Convert.ToInt32(sec.Range.Information(1));
                        if (Convert.ToInt32(sec.PageSetup.Orientation) == 1 && landPage == 0) landPage = page;
                        if (Convert.ToInt32(sec.PageSetup.Orientation) != 1 && portPage == 0) portPage = page;
                    }
                    Diag.Log("DIAG insertland：横排页=" + landPage + " 竖排页=" + portPage);
                    if (portPage > 0)
                    {
                        app.Selection.GoTo(1, 1, portPage);
                        Diag.Log("DIAG insertland：光标在竖排页时 4 秒 CPU=" + MeasureCpuSeconds(4).ToString("0.00") + "秒");
                    }
                    if (landPage > 0)
                    {
                        app.Selection.GoTo(1, 1, landPage);
                        Diag.Log("DIAG insertland：光标在横排页时 4 秒 CPU=" + MeasureCpuSeconds(4).ToString("0.00") + "秒");
                        app.ActiveWindow.WindowState = 2;
                        Diag.Log("DIAG insertland：横排页最小化后 4 秒 CPU=" + MeasureCpuSeconds(4).ToString("0.00") + "秒");
                        // Sets the window state back to 1 after the minimized measurement, so
                        // later actions do not run against a minimized window.
                        app.ActiveWindow.WindowState = 1;
                    }
                }
                catch (Exception e4) { Diag.Log("DIAG insertland：对照测量失败：" + e4.Message); }
                return;
            }
            if (a == "landscape")
            {
                LandscapeLab.Run();
                return;
            }
            if (a == "askui")
            {
                // Setting GBTHELPER_AUTORUN_ASKUI to "fancy", in any case, shows the six category
                // choices with their category colours; any other value shows the plain two-option
                // test dialog.
                if (string.Equals(Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_ASKUI"), "fancy", StringComparison.OrdinalIgnoreCase))
                {
                    string[] items =
                    {
                        "国家标准", "行业标准", "地方标准", "团体标准",
                        "企业标准", "标准化指导性技术文件"
                    };
                    Color[] col = new[]
                    {
                        CategoryColor("国家标准"), CategoryColor("行业标准"), CategoryColor("地方标准"),
                        CategoryColor("团体标准"), CategoryColor("企业标准"), CategoryColor("标准化指导性技术文件")
                    };
                    string pick = AskUserForm.Choose(null, "新建标准文件",
                        "请选择要新建的标准类别。", items, col, 16f, "开始", "取消");
                    // A null pick means the dialog was cancelled and is logged as <取消>.
                    Diag.Log("AutoRun：askui(fancy) 返回 —— " + (pick ?? "<取消>"));
                    return;
                }
                string box = "这是一段用于验证对话框渲染的测试正文。\r\n\r\n请选择「选项甲」，然后点击「按此处理」。";
                string chosen = AskUserForm.Choose(null, "UI自检", box, new[] { "选项甲", "选项乙" });
                Diag.Log("AutoRun：askui 返回 —— " + (chosen ?? "<取消>"));
                return;
            }
            if (a == "report")
            {
                RunReportForAutomation();
                return;
            }
            if (a == "pages")
            {
                RunPageBuildForAutomation();
                return;
            }
            if (a == "material")
            {
                RunMaterialForAutomation();
                return;
            }
            if (a == "lab")
            {
                InteractionLab.RunInteractionLab();
                return;
            }
            if (a == "usertest")
            {
                UserSimulator.Run();
                return;
            }
            // From here on every action needs a document: the source file is opened first if
            // named, and a failed open is only logged, so WaitForDocument may still find another
            // open document.
            string src = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_SRC");
            if (!string.IsNullOrEmpty(src))
            {
                if (WordBridge.OpenDocument(src, out string evt))
                    Diag.Log("AutoRun：已打开素材 " + src);
                else
                    Diag.Log("AutoRun：打开素材失败 —— " + evt);
            }
            // An unknown action also reaches this point, so it can open the source file and wait
            // for a document before the default case logs it as unknown.
            dynamic wb = WaitForDocument();
            if (wb == null)
            {
                Diag.Log("AutoRun：没有打开的文档，跳过。");
                return;
            }

            switch (a)
            {
                case "endline":
                    {
                        bool er = WordBridge.InsertEndLine(wb, out string em, out string ewarn);
                        Diag.Log("AutoRun：插入终结线 → " + (em ?? "成功") + (string.IsNullOrEmpty(ewarn) ? string.Empty : "（告警：" + ewarn + "）"));
                        string out2 = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                        // Saved only when the end line was inserted; a warning alone does not stop
                        // the save.
                        if (er && !string.IsNullOrEmpty(out2))
                        {
                            try { wb.SaveAs2(out2); Diag.Log("AutoRun：插入终结线后的文档已另存为 " + out2); }
                            catch (Exception se) { Diag.Log("AutoRun：终结线另存失败：" + se.Message); }
                        }
                        break;
                    }
                case "shizhong":
                    {
                        string msg2 = null;
                        bool ok2 = false;
                        try
                        {
                            int idx = 0;
                            // Scans paragraphs in order and stops at the first whose style name
                            // contains the first escaped text and not the second; its range
                            // becomes the selection.
                            for (int i = 1, n = (int)wb.Paragraphs.Count; i <= n; i++)
                            {
                                string txt = Convert.ToString(wb.Paragraphs[i].Style.NameLocal) ?? string.Empty;
                                if (txt.IndexOf("\u516c\u5f0f", StringComparison.Ordinal) >= 0 && txt.IndexOf("\u7834\u6298\u53f7", StringComparison.Ordinal) < 0)
                                {
                                    idx = i;
                                    break;
                                }
                            }
                            if (idx > 0)
                            {
                                wb.Paragraphs[idx].Range.Select();
                            }
                            // InsertShizhong is given no document, so it acts on the current
                            // selection; when no paragraph matched above, that is wherever the
                            // selection already was.
                            ok2 = WordBridge.InsertShizhong(out msg2);
                        }
                        catch (Exception sex) { msg2 = sex.Message; }
                        Diag.Log("AutoRun：式中说明 —— " + (ok2 ? "成功：" : "失败：") + msg2);
                        string out3 = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                        // Unlike endline, the document is saved whether or not the insert
                        // succeeded.
                        if (!string.IsNullOrEmpty(out3))
                        {
                            try { wb.SaveAs2(out3); } catch (Exception sex2) { Diag.Log("AutoRun：另存失败：" + sex2.Message); }
                        }
                        break;
                    }
                case "tablefix":
                    {
                        string msg3 = null;
                        bool ok3 = false;
                        try
                        {
                            // Selects the first table when there is one; FixTableFormat then works
                            // on the current selection, as with InsertShizhong.
                            if ((int)wb.Tables.Count > 0)
                            {
                                wb.Tables[1].Range.Select();
                            }
                            ok3 = WordBridge.FixTableFormat(out msg3);
                        }
                        catch (Exception tx) { msg3 = tx.Message; }
                        Diag.Log("AutoRun：修正表格 —— " + (ok3 ? "成功：" : "失败：") + msg3);
                        string out4 = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                        if (!string.IsNullOrEmpty(out4))
                        {
                            try { wb.SaveAs2(out4); Diag.Log("AutoRun：修正表格后的文档已另存为 " + out4); }
                            catch (Exception tx2) { Diag.Log("AutoRun：另存失败：" + tx2.Message); }
                        }
                        break;
                    }
                case "selftest":
                    SelfTest.Run();
                    break;
                case "unprotect":
                case "protect":
                    {
                        string key;
                        // The key returned by EnsureWritable is logged only when the document is
                        // not writable; both action names share this branch.
                        bool writable = WordBridge.EnsureWritable(wb, out key);
                        Diag.Log("AutoRun：文档可写性检查 —— " + (writable ? "可写" : "不可写：" + key) + "（本版本没有锁定功能，也不读任何密码）");
                        string outp = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                        if (!string.IsNullOrEmpty(outp))
                        {
                            try { wb.SaveAs2(outp); } catch (Exception ex) { Diag.Log("AutoRun：另存失败：" + ex.Message); }
                        }
                        break;
                    }
                case "check":
                    {
                        CheckReport rep = RunFullCheck(wb, false);
                        // The report is written using the OUT variable, which may be null when
                        // unset.
                        DumpReport(rep, Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT"));
                        break;
                    }
                case "fix":
                    {
                        // Runs the full check with fixing turned on, then lets
                        // NormalizeCoverAfterFixes return the document to use from here, which is
                        // the one saved below.
                        CheckReport rep = RunFullCheck(wb, true);
                        wb = Rules.FixEngine.NormalizeCoverAfterFixes(wb);
                        string outp = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                        DumpReport(rep, outp);
                        if (!string.IsNullOrEmpty(outp))
                        {
                            try
                            {
                                // The fixed copy sits next to the report path with ".fixed.docx"
                                // in place of the extension: OUT = C:\r\a.txt gives
                                // C:\r\a.fixed.docx. A null directory falls back to ".".
                                string fixedPath = System.IO.Path.Combine(Path.GetDirectoryName(outp) ?? ".",
                                    Path.GetFileNameWithoutExtension(outp) + ".fixed.docx");
                                wb.SaveAs2(fixedPath);
                                Diag.Log("AutoRun：修复后的文档已另存为 " + fixedPath);
                            }
                            catch (Exception ex)
                            {
                                Diag.Log("AutoRun：修复后另存失败：" + ex.Message);
                            }
                        }
                        break;
                    }
                case "export":
                    // The check result is discarded here; ExportReport is then called with a null
                    // argument.
                    RunFullCheck(wb, false);
                    ExportReport(null);
                    break;
                default:
                    Diag.Log("AutoRun：未知动作 " + action);
                    break;
            }
        }
    }
}
