/*
 * Builds a skeleton document from the first template, runs the rule engine on the active document
 * and logs each reported issue with its paragraph's style and shortened text. It then counts
 * issues from the two style rules that land on paragraphs whose style name contains a
 * generated-page key, and the check passes only when that count is zero. The active document is
 * closed in the finally block only if a skeleton was built. InstallStyles is a separate helper
 * that logs style-installation messages and swallows any exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
private static void T6_CheckOnGeneratedDoc(dynamic app)
        {
            Log("==== T6 体检对生成页的口径 ====");
            dynamic doc = null;
            GBTHelper.Core.SkeletonReport skeleton = null;
            try
            {
skeleton = GBTHelper.Core.SkeletonBuilder.Build(GBTHelper.Core.TemplateLibrary.All[0], out var serr);
                Log("     骨架生成：页数=" + (skeleton != null ? skeleton.Pages.Count.ToString() : "?") + " err=" + (serr ?? "无"));
                doc = app.ActiveDocument;
                if (doc == null) { Fail("T6 取到文档", "ActiveDocument 为空"); return; }
                int n = ParaCount(doc);
                Log("     骨架段数 = " + n);
                var rules = GBTHelper.Core.AppState.Rules;
                if (rules == null) { Fail("T6 规则集可用", "AppState.Rules 为空"); return; }
                GBTHelper.Rules.CheckReport report = GBTHelper.Rules.CheckEngine.Run(doc, rules);
                Log("     体检：段数=" + report.ParagraphCount + " 问题数=" + report.Issues.Count);
                foreach (GBTHelper.Rules.Issue iss in report.Issues)
                {
                    string sty = StyleOf(doc, iss.ParagraphNumber);
                    // Word paragraph text can end with a paragraph mark and, inside table cells,
                    // the 0x07 end-of-cell marker; both are stripped before trimming.
                    string tx = ParaText(doc, iss.ParagraphNumber).TrimEnd('\r', (char)0x07).Trim();
                    // Keeps log lines short: a 30-character text is logged as its first 24
                    // characters plus an ellipsis.
                    if (tx.Length > 24) tx = tx.Substring(0, 24) + "…";
                    Log("     · [" + iss.RuleId + "] 第" + iss.ParagraphNumber + "段 样式=[" + sty + "] " + Escape(tx) + " | " + iss.Message);
                }
                int falseHits = 0;
                foreach (GBTHelper.Rules.Issue iss in report.Issues)
                {
                    string sty = StyleOf(doc, iss.ParagraphNumber);
                    // An empty style name is never counted, even if the rule fired.
                    if (sty.Length > 0 && IsGeneratedPageStyle(sty))
                    {
                        // Only these two rule ids count as false hits; issues from other rules on
                        // generated pages are logged above but not counted.
                        if (iss.RuleId == "style_default_body" || iss.RuleId == "style_direct_format")
                        {
                            falseHits++;
                            Log("     [误报] " + iss.RuleId + " 命中生成页样式 [" + sty + "]");
                        }
                    }
                }
                Check("T6 生成页未被样式规则误报", falseHits == 0, "误报 " + falseHits + " 处");
            }
            catch (Exception ex) { Fail("T6 异常", ex.Message); }
            finally
            {
                // Runs on every exit path, including the early returns and exceptions. Only a
                // built skeleton is closed; without one the active document is the user's and stays open.
                if (skeleton != null) CloseDoc(doc);
            }
        }

        private static bool IsGeneratedPageStyle(string style)
        {
            string[] keys = { "前言", "引言", "目次", "目录", "参考文献", "索引", "附录标识", "附录标题", "标准正文", "正文" };
            // Ordinal substring match, so any style name merely containing a key also counts as
            // generated.
            foreach (string k in keys) if (style.IndexOf(k, StringComparison.Ordinal) >= 0) return true;
            return false;
        }

        private static void InstallStyles(dynamic doc)
        {
            try
            {
                // The installed-count output is discarded; only a non-empty message is logged.
                GBTHelper.Core.WordBridge.EnsureStandardStyles(doc, out int _, out string msg);
                if (!string.IsNullOrEmpty(msg)) Log("     [dbg] 样式安装：" + msg);
            }
            catch (Exception ex) { Log("     [dbg] 样式安装异常：" + ex.Message); }
        }
    }
}
