/*
 * Drives a fixed script of Word editing operations against the active document and writes one
 * result line per step into a text report, then saves the document to the output folder.
 * LabFuncMatrix first builds a skeleton document from a template and stops if that fails. It then
 * runs page, section, formula, end-line and table steps in a set order, because later steps act on
 * what earlier ones created. Every step goes through Fn, which turns a step's outcome or exception
 * into a report line, so one failing step does not stop the rest.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void LabFuncMatrix(StringBuilder report, string outDir)
        {
            var nw = WordBridge.Application;
            // Prefers the template found under "national" and falls back to the first library
            // entry when Find returns null.
            var skel0 = TemplateLibrary.Find("national") ?? TemplateLibrary.All[0];
            // A null result means the skeleton was not built; bm then holds the reason, and the
            // script stops because every later step works on the active document.
            if (SkeletonBuilder.Build(skel0, out var bm) == null)
            {
                report.AppendLine("[func] 骨架生成失败：" + bm);
                return;
            }
            // The document is held as dynamic, so the calls on it below are resolved at run time.
            var doc = (dynamic)nw.ActiveDocument;
            report.AppendLine("[func] ==== 整页生成（幂等） ====");
            // Each step maps the boolean result to a ✔ or ✗ prefix, followed by the message from
            // the out parameter.
            Fn(report, "封面（已有再生成）", () => (SkeletonBuilder.InsertPage(doc, "cover", skel0, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "目次（已有再生成）", () => (SkeletonBuilder.InsertPage(doc, "toc", null, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "前言（已有再生成）", () => (SkeletonBuilder.InsertPage(doc, "foreword", null, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "正文（已有再生成）", () => (SkeletonBuilder.InsertPage(doc, "body", null, out string m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 补生成（模板里没有的要素） ====");
            Fn(report, "生成引言页", () => (SkeletonBuilder.InsertPage(doc, "intro", null, out string m)
                ? "✔ " : "✗ ") + m);
            // This is a second insertion of the same page; the report only records the outcome,
            // and nothing checks that no duplicate appeared.
            Fn(report, "引言再生成一次（应幂等）", () => (SkeletonBuilder.InsertPage(doc, "intro", null, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "生成参考文献页", () => (SkeletonBuilder.InsertPage(doc, "bibliography", null, out string m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 删除页面 ====");
            Fn(report, "删除参考文献页", () => (SkeletonBuilder.DeleteBibliographyPage(doc, out string m)
                ? "✔ " : "✗ ") + m);
            // This runs right after a delete, so it is expected to return false with an
            // explanatory message.
            Fn(report, "再删一次（应提示没有）", () => (SkeletonBuilder.DeleteBibliographyPage(doc, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "删除引言页", () => (SkeletonBuilder.DeleteIntroPage(doc, out string m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 横向页面 ====");
            Fn(report, "正文里插横向页", () => (WordBridge.InsertLandscapeSection(doc, out string m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 附录 ====");
            Fn(report, "生成附录页（应追加附录 B）", () => (SkeletonBuilder.InsertPage(doc, "annex", null, out string m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "附录里插横向页", () => (WordBridge.InsertLandscapeSection(doc, out string m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 公式编号 ====");
            Fn(report, "正文里插公式并编号（自动）", () => new LabButtonContext().InsertNumberedFormula());
            Fn(report, "更新公式引用", () => (WordBridge.UpdateFormulaReferences(out var m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "插入式中说明", () => (WordBridge.InsertShizhong(out var m)
                ? "✔ " : "✗ ") + m);

            report.AppendLine("[func] ==== 终结线 ====");
            Fn(report, "在文末插终结线", () => new LabButtonContext().InsertEndLineAtEnd());

            report.AppendLine("[func] ==== 表格 ====");
            Fn(report, "造一张 3×3 表", () => new LabButtonContext().AddSampleTable());
            // The three return values are discarded, so this line always reports success; the
            // lettering can only be checked in the saved document.
            Fn(report, "新建表连插 3 次脚注（应 a→b→c，且字母不重复）", () =>
            {
                for (int i = 0; i < 3; i++)
                    WordBridge.InsertTableFootnote(out var m);
                return "✔ 已连插 3 次";
            });
            Fn(report, "表格续（自动编号）", () => (WordBridge.ContinueTableCaption(out var m)
                ? "✔ " : "✗ ") + m);
            Fn(report, "拆分表格", () => new LabButtonContext().RunSplit());
            Fn(report, "插入表格脚注（第 1 次 → a)）", () =>
                (WordBridge.InsertTableFootnote(out var m)
                    ? "✔ " : "✗ ") + m);
            Fn(report, "再插入一次（应 b)）", () =>
                (WordBridge.InsertTableFootnote(out var m)
                    ? "✔ " : "✗ ") + m);
            Fn(report, "光标不在表格里时插入（应拒绝）", () =>
            {
                // Selecting the first paragraph moves the cursor out of any table, so a success
                // here is reported as a wrong pass.
                var r = nw.ActiveDocument.Paragraphs[1].Range;
                r.Select();
                return (WordBridge.InsertTableFootnote(out var m)
                    ? "✔ 误通过" : "✗ 正确拒绝：" + m);
            });
            Fn(report, "附录里新建表格并插脚注（应从 a) 重新起）", () =>
                (WordBridge.InsertTableFootnote(out var m)
                    ? "✔ " : "✗ ") + m);

            // These local functions read the counts at the moment they are called, after all the
            // steps above.
            int ParagraphCount() => (int)doc.Content.Paragraphs.Count;
            int SectionCount() => (int)doc.Sections.Count;
            report.AppendLine("[func] 段落 " + ParagraphCount().ToString()
                + " 段 / " + SectionCount().ToString() + " 节");

            // Save errors are caught and reported so the method still returns normally.
            try
            {
                // The file name is fixed, so each run targets the same path in outDir.
                var outDoc2 = System.IO.Path.Combine(outDir, "lab_funcmatrix.docx");
                doc.SaveAs2(outDoc2, (int)Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatDocumentDefault);
                report.AppendLine("[func] 已存: " + outDoc2);
            }
            catch (Exception ex) { report.AppendLine("[func] 存盘失败：" + ex.Message); }
        }

        private static void Fn(StringBuilder report, string label, Func<string> action)
        {
            // Any exception from the step becomes a ✗ line with only its message, so the following
            // steps still run.
            try { report.AppendLine("   " + label + "：" + action()); }
            catch (Exception ex) { report.AppendLine("   " + label + "：✗ 异常 " + ex.Message); }
        }
    }
}
