/*
 * Drives the full-check, issue-list and export ribbon buttons on a document with known faults,
 * then checks AppState.LastReport, the document text after fixes and the exported files. The
 * constructor clears the shared report, so a check from an earlier test cannot satisfy a later
 * one. RuleIds reads the report the full check leaves behind, so a test must click the check
 * before calling it. Docs.CloseAll runs on dispose after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>Full check, the issue list with its fixes, the comment sheet export.</summary>
    public class CheckJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so clearing the static report here makes
        /// every test start as if no check had run.
        /// </summary>
        public CheckJobsTests() { AppState.LastReport = null; }

        public void Dispose() { Ui.Run(Docs.CloseAll); }

        private static string[] RuleIds()
        {
            // Distinct collapses repeated hits of one rule, so the array lists each rule id once,
            // however many paragraphs it fired on.
            return AppState.LastReport.Issues.Select(i => i.RuleId).Distinct().ToArray();
        }

        [Fact]
        public void FullCheckReportsTheKnownFaultsAndTheListFixesTheHalfWidthComma()
        {
            Word.Document doc = Ui.Run(Docs.Faulty);
            Ui.Click("btnFullCheck", "全部自动修复", "关闭");
            // Splitting on the full-width colon keeps only the title before it, so the match does
            // not depend on the text that follows.
            Assert.Contains("GBTHelper — 修改意见清单", Ui.Dialogs.Select(d => d.Split('：')[0]));
            string[] rules = RuleIds();
            foreach (string id in new[] { "modal_word", "halfwidth_punct", "required_section", "foreword_missing", "heading_skip_level" })
                Assert.Contains(id, rules);
            // The expected text uses the full-width comma, so the fix-all answer must have
            // rewritten paragraph 3 in place.
            Assert.Equal("本文件规定了测试产品的技术要求，适用于测试产品的生产。", Ui.Run(() => Docs.Text(doc.Paragraphs[3])));
        }

        [Fact]
        public void FullCheckOfAProtectedDocumentKeepsItsProtectionWarning()
        {
            Word.Document doc = Ui.Run(Docs.Faulty);
            // 3 is wdAllowOnlyReading, so the check runs on a read-only document and the report
            // must still carry the protection warning.
            Ui.Run(() => doc.Protect(3));
            Ui.Click("btnFullCheck", "关闭");
            Assert.Contains(AppState.LastReport.Warnings, w => w.Contains("当前文档处于保护状态"));
        }

        [Fact]
        public void IssueListAsksBeforeAnyCheckAndFixesTheSelectedModalWord()
        {
            Word.Document doc = Ui.Run(Docs.Faulty);
            Ui.Click("btnIssueList");
            Assert.Contains("请先点「全文体检」", Ui.Dialogs.Single());

            Ui.Click("btnFullCheck", "关闭");
            // The callback selects the grid row whose cell text contains 必须 and presses 处理选中
            // through BeginInvoke, so the press is queued until the callback has returned.
            Func<Form, bool> selectModal = f =>
            {
                var grid = Ui.All(f).OfType<DataGridView>().FirstOrDefault();
                if (grid == null) return false;
                grid.ClearSelection();
                grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells.Cast<DataGridViewCell>().Any(c => Convert.ToString(c.Value).Contains("必须"))).Selected = true;
                f.BeginInvoke((MethodInvoker)delegate { Ui.All(f).OfType<Button>().First(b => b.Text == "处理选中").PerformClick(); });
                return true;
            };
            Ui.Click("btnIssueList", selectModal, "按此处理", "关闭");
            // The last paragraph is expected to read 应 where the fault was, so the selected
            // modal-word issue was fixed in place.
            Assert.Equal("设备应可靠接地。", Ui.Run(() => Docs.Text(doc.Paragraphs[doc.Paragraphs.Count])));
        }

        [Fact]
        public void IssueListRefusesTheReportOfAnotherDocument()
        {
            Ui.Run(Docs.Faulty);
            Ui.Click("btnFullCheck", "关闭");
            // A second document opened after the check leaves the stored report belonging to a
            // document that is no longer active.
            Ui.Run(() => Docs.New("|另一份文件。"));
            Ui.Click("btnIssueList");
            Assert.DoesNotContain(Ui.Dialogs, d => d.StartsWith("GBTHelper — 修改意见清单", StringComparison.Ordinal));
        }

        [Fact]
        public void ExportReportWritesTheCommentSheetAndItsTextCopy()
        {
            Word.Document doc = Ui.Run(Docs.Faulty);
            Docs.Save(doc, "faulty.docx");
            Ui.Click("btnExportReport");
            // The export folder sits under LocalApplicationData, and the sheet is named after the
            // saved document's base name.
            string export = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GBTHelper", "export");
            // Single fails unless exactly one file matches the wildcard, so one export must write
            // one sheet.
            string sheet = Directory.GetFiles(export, "faulty_修改意见表_*.docx").Single();
            // The text copy shares the sheet's path and differs only in extension.
            string text = File.ReadAllText(Path.ChangeExtension(sheet, ".txt"));
            Assert.Contains("必须", text);
            Word.Document opened = Ui.Run(() => Ui.App.Documents.Open(sheet));
            string table = Ui.Run(() => opened.Tables[1].Range.Text);
            foreach (string head in new[] { "序号", "章条编号", "意见" }) Assert.Contains(head, table);
        }
    }
}
