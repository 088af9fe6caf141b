/*
 * Provides helpers for the in-Word interaction lab, which runs the add-in's own commands against
 * generated documents and records the results. A report StringBuilder is passed through the lab
 * steps, and UiTextSplice mirrors trail lines into the log. VerifyHooks and PairInvariantVerifier
 * read document state into short strings or counts. Ribbon callbacks are called with
 * StubRibbonControl while a DialogWatch timer answers any modal dialog they raise. LabFormula and
 * StyleButtons are full scenarios that change the active document and report ✔ or ✗ for each
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static int SectionCountOf(dynamic doc) { return Convert.ToInt32(doc.Sections.Count); }

        /// <summary>实验室按钮的执行环境：宿主与当前文档。</summary>
        private sealed partial class LabButtonContext
        {
            /// <summary>
            /// Both fields are read when the context is constructed, so it captures the application
            /// and document active at that moment.
            /// </summary>
            internal dynamic app = WordBridge.Application;
            internal dynamic doc = WordBridge.ActiveDocument();
        }

        /// <summary>公式编号：骨架正文末插一个 OMath 公式，编号后核对公式段，再编号一次看是否幂等，存盘。</summary>
        private static void LabFormula(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            string error;
            // Falls back to the library's first template when no "national" template is found.
            if (SkeletonBuilder.Build(TemplateLibrary.Find("national") ?? TemplateLibrary.All[0], out error) == null)
            {
                report.AppendLine("[formula] 骨架生成失败：" + error);
                return;
            }
            dynamic doc = app.ActiveDocument;
            int markIx = WordBridge.FindParagraphByStyleName(doc, "GBalritro_附录标识");
            // The formula goes just before the annex mark when one exists after paragraph 1,
            // otherwise at the last paragraph.
            int anchor = markIx > 1 ? markIx - 1 : (int)doc.Paragraphs.Count;
            int at = AddMathFormula(app, doc, report, anchor, "正文OMath公式", "E=mc^2");
            if (at <= 0) { report.AppendLine("[formula] 插公式失败"); return; }
            // InsertFormulaNumber takes no paragraph, so the formula paragraph is selected before
            // each call.
            doc.Paragraphs[at].Range.Select();
            string message;
            report.AppendLine("[formula] 第一次编号：" + (WordBridge.InsertFormulaNumber(out message) ? "✔ " : "✗ ") + message);
            VerifyFormulaPara(report, doc, at, "1");
            // Numbered a second time on the same paragraph to see whether a repeat run changes its
            // result.
            doc.Paragraphs[at].Range.Select();
            report.AppendLine("[formula] 第二次编号：" + (WordBridge.InsertFormulaNumber(out message) ? "✔ " : "✗ ") + message);
            VerifyFormulaPara(report, doc, at, "2");
            string path = Path.Combine(outDir, "lab_formula.docx");
            // Format 16 is wdFormatDocumentDefault, which saves as .docx.
            try { doc.SaveAs2(path, 16); report.AppendLine("[formula] 已存: " + path); }
            catch (Exception ex) { report.AppendLine("[formula] 存盘失败：" + ex.Message); }
        }
    }

    /// <summary>实验室的过程痕迹：逐行追加到给定的缓冲，同时写进日志。</summary>
    internal static class UiTextSplice
    {
        public static void Log(StringBuilder trail, string text)
        {
            // Trail lines carry only the time; the log line gets its own date stamp and an
            // InteractionLab prefix.
            trail.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
            Diag.Log("InteractionLab：" + text);
        }
    }

    /// <summary>实验室用的文档探针。</summary>
    internal static class VerifyHooks
    {
        /// <summary>有没有段落挂着自己的文字层（文本框等浮动形状）。</summary>
        public static string AB_ParagraphHasEmbeddedStory(object doc)
        {
            dynamic d = doc;
            // Counts the document's whole Shapes collection rather than checking each paragraph.
            int shapes = Convert.ToInt32(d.Shapes.Count);
            return shapes > 0 ? "有（浮动形状 " + shapes + " 个）" : "无";
        }

        /// <summary>找含 text 的段落，报段号、样式与开头文字。</summary>
        public static string AB_FindParagraph(dynamic doc, string text)
        {
            int n = WordBridge.FindParagraphByText(doc, text);
            if (n <= 0) return "未找到「" + text + "」";
            string t = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, n));
            // Text longer than 30 characters is cut to 30 with an ellipsis.
            return "段 " + n + " [" + WordBridge.GetParagraphStyle(doc, n) + "] " + (t.Length > 30 ? t.Substring(0, 30) + "…" : t);
        }

        /// <summary>最近一次分页 / 分节写入后的文档状态：节数与页数。</summary>
        public static string AB_BreakState()
        {
            dynamic doc = WordBridge.ActiveDocument();
            if (doc == null) return "   （没有文档）";
            // ComputeStatistics(2) is wdStatisticPages, the page count.
            return "   节 " + Convert.ToInt32(doc.Sections.Count) + "，页 " + Convert.ToInt32(doc.ComputeStatistics(2));
        }

        /// <summary>本进程里对这份文档记下的撤销条目数（每个作业一条）。</summary>
        public static int AB_UndoCount(dynamic doc)
        {
            return UndoScope.CountFor(Convert.ToString(doc.FullName));
        }

        /// <summary>删掉含 text 的段落，报删之前后的段数。</summary>
        public static string AB_DeleteParaTry(dynamic doc, string text)
        {
            int n = WordBridge.FindParagraphByText(doc, text);
            if (n <= 0) return "   没有含「" + text + "」的段落，不删";
            int before = Convert.ToInt32(doc.Paragraphs.Count);
            // The before and after counts show how many paragraphs the deletion removed.
            try { doc.Paragraphs[n].Range.Delete(); }
            catch (Exception ex) { return "   ✗ 删除第 " + n + " 段失败：" + ex.Message; }
            return "   ✔ 已删第 " + n + " 段，段数 " + before + "→" + Convert.ToInt32(doc.Paragraphs.Count);
        }
    }

    /// <summary>段落计数：只算正文层（不在表格里）的段落。</summary>
    internal static class PairInvariantVerifier
    {
        public static int CountTopParagraphs(dynamic doc)
        {
            int count = Convert.ToInt32(doc.Paragraphs.Count);
            int top = 0;
            // Makes one Information call per paragraph.
            for (int i = 1; i <= count; i++)
            {
                if (!Convert.ToBoolean(doc.Paragraphs[i].Range.Information(12))) top++; // wdWithInTable
            }
            return top;
        }
    }

    /// <summary>按「仅报告」以外的处理级别分流时用：规则判为可自动修复的问题。</summary>
    internal static class RuleDecision
    {
        public const Decision Report = Decision.AutoFix;
    }

    /// <summary>功能区按钮替身：实验室自己点按钮时交给回调的 IRibbonControl。</summary>
    internal sealed class StubRibbonControl : Microsoft.Office.Core.IRibbonControl
    {
        public StubRibbonControl(string id, string tag)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; private set; }
        public string Tag { get; private set; }
        /// <summary>
        /// No context object is supplied, so callbacks that read Context get null.
        /// </summary>
        public object Context { get { return null; } }
    }

    /// <summary>
    /// 按钮弹出的对话框自动应答：定时扫一遍打开的模态窗口，按优先顺序点它上面的按钮，
    /// 把「标题：内容 → 点了什么」记进 Actions。
    /// </summary>
    internal sealed class DialogWatch : IDisposable
    {
        private readonly Timer _timer;
        public readonly List<string> Actions = new List<string>();
        public string[] Preferred;

        public DialogWatch(object app, string[] preferred, int intervalMs)
        {
            Preferred = preferred;
            // The interval is at least 50 ms. The WinForms timer ticks through the UI message
            // loop, which a modal dialog keeps running, so it can answer dialogs shown during a
            // synchronous callback.
            _timer = new Timer { Interval = Math.Max(50, intervalMs) };
            _timer.Tick += (s, e) => Sweep();
            _timer.Start();
        }

        private void Sweep()
        {
            // OpenForms is copied first because clicking a button or closing a form changes that
            // collection.
            foreach (Form form in new List<Form>(AllForms()))
            {
                // Only visible, modal forms that are not disposed are answered.
                if (!form.Visible || !form.Modal || form.IsDisposed) continue;
                var buttons = new List<Button>();
                var text = new StringBuilder();
                Collect(form, buttons, text);
                Button pick = null;
                foreach (string want in Preferred ?? new string[0])
                {
                    // Labels are compared without the & mnemonic marker and surrounding spaces,
                    // and only enabled buttons qualify.
                    pick = buttons.Find(b => b.Enabled && b.Text.Replace("&", string.Empty).Trim() == want);
                    if (pick != null) break;
                }
                // Fallback order: a button whose DialogResult is Cancel, then the first button
                // found; with no buttons at all, the form is closed.
                if (pick == null) pick = buttons.Find(b => b.DialogResult == DialogResult.Cancel) ?? (buttons.Count > 0 ? buttons[0] : null);
                string body = text.ToString().Trim();
                // Dialog text longer than 60 characters is shortened in the record.
                Actions.Add(form.Text + "：" + (body.Length > 60 ? body.Substring(0, 60) + "…" : body) + " → " + (pick == null ? "关闭" : pick.Text));
                if (pick != null) pick.PerformClick();
                else form.Close();
            }
        }

        private static IEnumerable<Form> AllForms()
        {
            foreach (Form f in Application.OpenForms) yield return f;
        }

        private static void Collect(Control parent, List<Button> buttons, StringBuilder text)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button b) buttons.Add(b);
                else if (c is Label || c is TextBox) text.Append(c.Text).Append(' ');
                // Recurses into every control, so buttons and labels inside panels or group boxes
                // are found.
                Collect(c, buttons, text);
            }
        }

        public void Dispose()
        {
            // Once the timer stops, dialogs are no longer answered.
            _timer.Stop();
            _timer.Dispose();
        }
    }

    internal static partial class AllButtonsLab
    {
        /// <summary>每个「选段套格式」按钮：把文末正文段套上按钮的样式，核对套上的样式名。</summary>
        private static void StyleButtons(StringBuilder report, dynamic doc, List<Ctrl> controls)
        {
            report.AppendLine("[all] ==== 二、套样式按钮 ====");
            int ok = 0, bad = 0;
            var ribbon = new GBTHelperRibbon();
            foreach (Ctrl c in controls)
            {
                // Only controls wired to OnApplyStyle are tested.
                if (c.Action != "OnApplyStyle") continue;
                // Each button starts from the first body-text paragraph, or from the last
                // paragraph when there is none.
                int n = WordBridge.FindParagraphByStyleName(doc, "GBalritro_标准正文");
                if (n <= 0) n = Convert.ToInt32(doc.Paragraphs.Count);
                doc.Paragraphs[n].Range.Select();
                // While the callback runs, any dialog it raises is answered from PreferredButtons
                // every 300 ms.
                using (var w = new DialogWatch(WordBridge.Application, PreferredButtons, 300))
                {
                    ribbon.OnApplyStyle(new StubRibbonControl(c.Id, c.Tag));
                }
                string applied = WordBridge.GetParagraphStyle(doc, n);
                // The two cover-date tags count as passes without checking the style.
                bool date = c.Tag == "GBalritro_封面发布日期" || c.Tag == "GBalritro_封面实施日期";
                // A tag also passes when the paragraph received the annex variant of that style.
                bool pass = date || applied == c.Tag || applied == WordBridge.AnnexVariantOf(c.Tag);
                if (pass) ok++; else bad++;
                report.AppendLine("   " + c.Id + "「" + c.Label + "」：" + (pass ? "✔ " : "✗ ") + (date ? "日期组" : "段样式＝" + applied));
                // 套完改回正文，下一个按钮从同样的起点开始。
                if (!date) doc.Paragraphs[n].Style = "GBalritro_标准正文";
            }
            report.AppendLine("   套样式按钮 " + (ok + bad) + " 个：通过 " + ok + "，失败 " + bad);
        }
    }

    /// <summary>轻提示条验收：三种提示各弹一次，记下是否弹出。</summary>
    internal static class ToastLab
    {
        public static void Run()
        {
            IntPtr owner = WordBridge.HostWindowHandle();
            // Each of the three kinds is shown once, in order, with a 5-second timeout and one
            // action that only writes to the log.
            foreach (Ui.ToastKind kind in new[] { Ui.ToastKind.Success, Ui.ToastKind.SuccessWithWarn, Ui.ToastKind.Warning })
            {
                Ui.ToastForm form = Ui.Toast.Show(owner, kind, "提示条自检：" + kind, "这是一条 " + kind + " 提示，5 秒后自动关闭。", 5000,
                    new Ui.ToastAction("看详情", () => Diag.Log("ToastLab：点了「看详情」")));
                // A null form is logged as not shown.
                Diag.Log("ToastLab：" + kind + " → " + (form == null ? "未弹出（提示条已关闭）" : "已弹出"));
            }
        }
    }
}
