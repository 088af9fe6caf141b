/*
 * Runs a diagnostic in a new Word document that checks note and figure-footnote styles and the
 * menu date-group builder, and writes each outcome to the shared report. Standard styles are
 * installed first, so every later style name can resolve. Each style is applied to its own sample
 * paragraph and the list numbering Word shows is recorded. The document is then saved to the
 * output folder and closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        // 注/注脚样式 + 菜单日期组实测
        private static void LabNoteStyles(System.Text.StringBuilder report, string outDir)
        {
            dynamic doc = GBTHelper.Core.WordBridge.Application.Documents.Add();
            int created;
            string names;
            bool installed = GBTHelper.Core.WordBridge.EnsureStandardStyles(doc, out created, out names);
            report.AppendLine("[notedate] 样式安装: " + installed + " 共 " + created + " 个 " + (names ?? string.Empty));
            foreach (string sn in new string[] { "GBalritro_注：", "GBalritro_注×：", "GBalritro_注后", "GBalritro_注X后", "GBalritro_英文注：", "GBalritro_英文注×：", "GBalritro_图表脚注", "GBalritro_图表脚注内容", "GBalritro_表格续" })
            {
                try
                {
                    dynamic para = doc.Paragraphs.Add();
                    para.Range.Text = "X";
                    // Counting the paragraphs from the document start to the new paragraph's end
                    // gives its 1-based position, which is then used to restyle it.
                    int paraIndex = (int)doc.Range(0, (int)para.Range.End).Paragraphs.Count;
                    doc.Paragraphs[paraIndex].Style = sn;
                    string listString;
                    try
                    {
                        listString = System.Convert.ToString(doc.Paragraphs[paraIndex].Range.ListFormat.ListString);
                    }
                    catch
                    {
                        // If reading the numbering fails, this marker is used so the style still
                        // gets a report row.
                        listString = "<读取失败>";
                    }
                    report.AppendLine("  " + sn + " → 显示编号=[" + listString + "] 文本=[X]");
                }
                catch (Exception ex)
                {
                    report.AppendLine("  " + sn + " → 套用失败: " + ex.Message);
                }
            }
            try
            {
                // The date-group call is given only a label and no range, so a fresh paragraph is
                // selected first to set where it works.
                doc.Paragraphs.Add().Range.Select();
                string d2c;
                bool danim = GBTHelper.Core.WordBridge.BuildDateGroupAtCursor("发布", out d2c);
                report.AppendLine("[notedate] 菜单日期组: " + danim + " —— " + d2c);
            }
            catch (Exception ex)
            {
                report.AppendLine("[notedate] 菜单日期组异常: " + ex.Message);
            }
            InteractionLab.SaveLabDoc(doc, System.IO.Path.Combine(outDir, "lab_notes.docx"), report);
            // Passing false discards pending changes, because the copy was already saved just
            // above.
            doc.Close(false);
        }
    }
}
