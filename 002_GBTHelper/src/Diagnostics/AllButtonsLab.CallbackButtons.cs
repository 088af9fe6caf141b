/*
 * Invokes the ribbon button callbacks through reflection against a Word document and reports, for
 * each one, whether it raised dialogs, changed the document or exported files. Buttons are
 * filtered and sorted by Rank, then run one by one under a single DialogWatch that clicks
 * preferred buttons. The watch's Actions list is shared across the run, so each button reads only
 * the entries added after its own baseline. EnsureLabDoc runs before each button and again after a
 * normal result. A button fails when its method is missing, it throws, or any popup text contains
 * "出错".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>把整个 GB/T 功能区的"按钮回调"都反射式地调一遍，验证真正挂在界面上的那些方法本身可用。</summary>
    internal static partial class AllButtonsLab
    {
        private static void CallbackButtons(StringBuilder report, dynamic doc, List<Ctrl> controls)
        {
            report.AppendLine("[all] ==== 三、其余按钮（反射调真实回调 + 自动点确定） ====");

            // Only controls of kind "button" with a non-empty Action are kept, so other kinds and
            // buttons without an Action are skipped.
            var list = new List<Ctrl>();
            foreach (var b in controls)
            {
                if (b.Kind != "button" || string.IsNullOrEmpty(b.Action)) continue;
                if (b.Action == "OnApplyStyle") continue;    // 已由第二项覆盖
                list.Add(b);
            }
            // List.Sort is not stable, so buttons with equal Rank may run in any order relative to
            // each other.
            list.Sort((a, b) => Rank(a.Action).CompareTo(Rank(b.Action)));

            int okN = 0, failN = 0;
            dynamic app = WordBridge.Application;
            // The number of open documents is captured once, before any callback runs, and is
            // passed to every EnsureLabDoc call as its baseline.
            int docCount = Convert.ToInt32(app.Documents.Count);

            using (var w = new DialogWatch(app, PreferredButtons, 800))
            {
                foreach (var b in list)
                {
                    EnsureLabDoc(app, doc, docCount);

                    string ps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                             "GBTHelper", "export");
                    // Counting .docx files before and after the callback detects exports: 3 before
                    // and 5 after yields "导出目录新增 2 个 docx".
                    int docsBefore = CountFiles(ps, "*.docx");
                    // paraRef and nPara hold the same count. paraRef is compared with the active
                    // document's count in the OnBuildSkeleton branch, and nPara with the lab
                    // document's count.
                    int paraRef = Convert.ToInt32(doc.Paragraphs.Count);
                    int nPara = Convert.ToInt32(doc.Paragraphs.Count);
                    int nSec = Convert.ToInt32(doc.Sections.Count);
                    int nTable = Convert.ToInt32(doc.Tables.Count);

                    // Actions entries at or beyond this index belong to the current button.
                    int watchBase = w.Actions.Count;
                    w.Preferred = (b.Action == "OnSaveAsStandardName") ? SaveDialogSafe : PreferredButtons;
                    string pre = "";
                    if (b.Action == "OnSaveAsStandardName")
                    {
                        // The text returned by FillStandardName is appended to the change summary,
                        // even if nothing else changed.
                        pre = FillStandardName(doc);
                    }

                    try
                    {
                        var instance = new GBTHelperRibbon();
                        // Only an instance method taking exactly one IRibbonControl matches. Any
                        // other signature returns null and counts as a failure.
                        var method = instance.GetType().GetMethod(b.Action,
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            null, new Type[] { typeof(Microsoft.Office.Core.IRibbonControl) }, null);
                        if (method == null)
                        {
                            string mLost = "✗ 找不到回调方法";
                            failN++;
                            report.AppendLine("   " + b.Id + "「" + b.Label + "」：" + mLost);
                            EnsureLabDoc(app, doc, docCount);
                            continue;
                        }

                        // A fresh ribbon instance is created for each button, and the stub carries
                        // that button's Id and Tag.
                        method.Invoke(instance, new object[] { new StubRibbonControl(b.Id, b.Tag) });

                        // 等到它弹了窗，或者 4 秒没反应就算了
                        var until = DateTime.UtcNow.AddSeconds(4);
                        // DoEvents keeps pumping messages so the callback's dialog can show and
                        // the watcher can act. The loop exits as soon as the first new action
                        // appears.
                        while (DateTime.UtcNow < until && w.Actions.Count == watchBase)
                        {
                            Thread.Sleep(120);
                            System.Windows.Forms.Application.DoEvents();
                        }

                        // 记录文档有多大变化
                        int paraNow = Convert.ToInt32(doc.Paragraphs.Count);
                        int secNow = Convert.ToInt32(doc.Sections.Count);
                        int tableNow = Convert.ToInt32(doc.Tables.Count);
                        string growth = "";
                        if (b.Action == "OnBuildSkeleton")
                        {
                            try
                            {
                                // When a new document has opened, ActiveDocument is that document.
                                // Its stats are reported only if its paragraph count differs from
                                // paraRef.
                                dynamic nd = app.ActiveDocument;
                                int np = Convert.ToInt32(nd.Paragraphs.Count);
                                if (np != paraRef) growth = "新文档 " + np + " 段 / "
                                    + Convert.ToInt32(nd.Sections.Count) + " 节 / "
                                    + Convert.ToInt32(nd.ComputeStatistics(2)) + " 页 ";
                            }
                            catch (Exception ex0) { Diag.Log("allbuttons：读取新建文档失败 —— " + ex0.Message); }
                        }
                        int docsAfter = CountFiles(ps, "*.docx");
                        string exported = docsAfter > docsBefore
                            ? "导出目录新增 " + (docsAfter - docsBefore) + " 个 docx " : "";

                        var mut = new StringBuilder();
                        mut.Append(growth).Append(exported).Append(pre);
                        if (paraNow != nPara) mut.Append("段 " + nPara + "→" + paraNow + " ");
                        if (secNow != nSec) mut.Append("节 " + nSec + "→" + secNow + " ");
                        if (tableNow != nTable) mut.Append("表 " + nTable + "→" + tableNow + " ");

                        var popups = new List<string>();
                        for (int i = watchBase; i < w.Actions.Count; i++) popups.Add(w.Actions[i]);
                        string pop = popups.Count == 0 ? "未弹窗" : string.Join("；", popups.ToArray());

                        bool bad = false;
                        // An ordinal substring test on each popup text decides failure. Any popup
                        // without "出错" passes.
                        foreach (string p in popups) if (p.IndexOf("出错", StringComparison.Ordinal) >= 0) bad = true;
                        // For example, paragraphs going from 10 to 12 with no popup give "✔ 段
                        // 10→12｜未弹窗".
                        string mLine = (bad ? "✗ " : "✔ ") + (mut.Length == 0 ? "文档未变" : mut.ToString().Trim()) + "｜" + pop;
                        if (bad) failN++; else okN++;
                        report.AppendLine("   " + b.Id + "「" + b.Label + "」：" + mLine);

                        // 还原文档
                        EnsureLabDoc(app, doc, docCount);
                    }
                    catch (TargetInvocationException tie)
                    {
                        failN++;
                        // The inner exception carries the callback's own error rather than the
                        // reflection wrapper's message.
                        string msg = tie.InnerException != null ? tie.InnerException.Message : tie.Message;
                        report.AppendLine("   " + b.Id + "「" + b.Label + "」：✗ 未捕获异常 " + msg);
                    }
                    catch (Exception ex)
                    {
                        failN++;
                        report.AppendLine("   " + b.Id + "「" + b.Label + "」：✗ 异常 " + ex.Message);
                    }
                }
            }

            // okN plus failN equals list.Count, because each button increments exactly one of
            // them.
            report.AppendLine("   共 " + list.Count + " 个按钮：通过 " + okN + "，失败 " + failN
                + (failN == 0 ? "  ✔ 全通过" : "  ✗ 见上"));
        }
    }
}
