/*
 * Builds a throwaway Word document in a fixed layout of body paragraphs, annex marks and 2x2
 * tables. It then asks WordBridge to number each table's caption, and logs the resulting number,
 * style and text for each table. Every helper types at the shared Word Selection and leaves the
 * cursor after what it wrote, so the order of calls in Run decides the layout. Log buffers lines
 * and forwards them to Diag, and Flush writes the buffer out only when GBTHELPER_AUTORUN_OUT is
 * set.
 */
using System;
using System.Collections.Generic;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 表序号实验台。
    /// </summary>
    internal static class TableNumberLab
    {
        /// <summary>
        /// Style applied by Prose to ordinary body paragraphs.
        /// </summary>
        private const string BodyStyle = "GBalritro_标准正文";

        /// <summary>
        /// Places tables before any annex, inside annex A (one of them after an empty paragraph)
        /// and inside annex B, so numbering can be compared across these positions. A failure while
        /// building jumps to the outer catch, but the document is still closed and the report still
        /// flushed.
        /// </summary>
        public static void Run()
        {
            dynamic app = WordBridge.Application;
            dynamic doc = null;

            try
            {
                doc = app.Documents.Add();

                int registered;
                string registerError;
                WordBridge.EnsureStandardStyles(doc, true, out registered, out registerError);
                Log("样式库：" + registered + " 个" + (string.IsNullOrEmpty(registerError) ? "" : "（" + registerError + "）"));

                // EndKey(6) moves the cursor to the end of the story, so typing starts after any
                // existing content.
                app.Selection.EndKey(6);
                Prose(app, "本文件规定了×××的试验方法。");
                AddTable(app);
                Prose(app, "试验条件见表。");
                AddTable(app);
                AnnexMark(app);
                ProseStyle(app, "规范性", "GBalritro_附录前");

                AddTable(app);
                Prose(app, "附录A的说明。");
                AddTable(app);
                EmptyParagraph(app);
                AddTable(app);
                AnnexMark(app);
                ProseStyle(app, "资料性", "GBalritro_附录前");

                AddTable(app);
                Prose(app, "附录B的说明。");
                AddTable(app);

                int tableCount = (int)doc.Tables.Count;
                Log("共 " + tableCount + " 张表，逐张编号：");

                // Word collections are 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= tableCount; i++)
                {
                    dynamic table = doc.Tables[i];

                    try
                    {
                        // NumberTableCaption takes no table argument and works from the current
                        // selection, so a table that cannot be selected is skipped.
                        table.Range.Select();
                    }
                    catch (Exception ex)
                    {
                        Log("  第 " + i + " 张：光标进不了表格 —— " + ex.Message);
                        continue;
                    }

                    string reason;
                    bool ok = WordBridge.NumberTableCaption(out reason);

                    // Counting the paragraphs from the document start up to the table's start
                    // gives the index of the paragraph just before the table. For example, a table
                    // that follows three paragraphs gives paraIndex 3, and that paragraph is read
                    // as the caption.
                    int paraIndex = (int)doc.Range(0, (int)table.Range.Start).Paragraphs.Count;
                    string style = WordBridge.GetParagraphStyleName(doc, paraIndex);
                    // ListString is the automatic number text Word renders for the paragraph.
                    string number = Convert.ToString(doc.Paragraphs[paraIndex].Range.ListFormat.ListString);

                    string text = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, paraIndex)).Trim();
                    // When numbering succeeds on an empty caption, sample text is filled in and
                    // the text and number are reread, so the log shows them together.
                    if (ok && string.IsNullOrEmpty(text))
                    {
                        WordBridge.SetParagraphText(doc, paraIndex, "试验方法");
                        text = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, paraIndex)).Trim();
                        number = Convert.ToString(doc.Paragraphs[paraIndex].Range.ListFormat.ListString);
                    }

                    Log("  第 " + i + " 张：ok=" + ok + "  编号=" + Show(number) + "  样式=" + Short(style) + "  文字=" + Show(text) + (ok ? "" : "  原因=" + reason));
                }
            }
            catch (Exception ex)
            {
                Log("实验异常：" + ex.Message);
            }
            finally
            {
                try
                {
                    if (doc != null)
                    {
                        // Close(0) discards changes instead of saving.
                        doc.Close(0);
                    }
                }
                catch (Exception ex)
                {
                    Log("关文档失败：" + ex.Message);
                }

                Flush();
            }
        }

        private static void Prose(dynamic app, string text)
        {
            ProseStyle(app, text, BodyStyle);
        }

        /// <summary>
        /// Setting the style before typing applies it to the new paragraph. With empty text, only
        /// an empty paragraph in that style is produced.
        /// </summary>
        private static void ProseStyle(dynamic app, string text, string styleName)
        {
            try
            {
                dynamic sel = app.Selection;
                sel.Style = styleName;
                if (!string.IsNullOrEmpty(text))
                {
                    sel.TypeText(text);
                }
                sel.TypeParagraph();
            }
            catch (Exception ex)
            {
                Log("写段落失败（" + text + "）：" + ex.Message);
            }
        }

        /// <summary>
        /// Writes an empty paragraph in the annex mark style, which Run places before each annex's
        /// ProseStyle line.
        /// </summary>
        private static void AnnexMark(dynamic app)
        {
            try
            {
                dynamic sel = app.Selection;
                sel.Style = "GBalritro_附录标识";
                sel.TypeParagraph();
            }
            catch (Exception ex)
            {
                Log("写附录标识失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Adds an empty paragraph in whatever style is current, so the next table follows a blank
        /// paragraph rather than text.
        /// </summary>
        private static void EmptyParagraph(dynamic app)
        {
            try
            {
                app.Selection.TypeParagraph();
            }
            catch (Exception ex)
            {
                Log("补空段失败：" + ex.Message);
            }
        }

        private static void AddTable(dynamic app)
        {
            try
            {
                dynamic doc = app.ActiveDocument;
                dynamic sel = app.Selection;

                // Collapse(0) reduces the selection to its end point, so the table does not
                // replace selected content.
                sel.Collapse(0);
                dynamic rng = doc.Tables.Add(sel.Range, 2, 2);
                try
                {
                    rng.Cell(1, 1).Range.Text = "项目";
                    rng.Cell(1, 2).Range.Text = "指标";
                    rng.Cell(2, 1).Range.Text = "甲";
                    rng.Cell(2, 2).Range.Text = "1";
                }
                catch (Exception ex)
                {
                    Log("填表内容失败：" + ex.Message);
                }

                // Selecting the empty range at the table's end puts the cursor after the table for
                // the next helper.
                doc.Range((int)rng.Range.End, (int)rng.Range.End).Select();
            }
            catch (Exception ex)
            {
                Log("插表失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Static buffer shared by Log and Flush, which keeps growing across Run calls in one
        /// process.
        /// </summary>
        private static readonly List<string> Lines = new List<string>();

        private static string Show(string value)
        {
            // Strips carriage returns and shows ideographic spaces as a visible mark, so padding
            // inside numbers can be seen in the report.
            return value == null ? "(null)" : "\"" + value.Replace("\r", "").Replace("\u3000", "␣") + "\"";
        }

        private static string Short(string styleName)
        {
            // Null becomes an empty string.
            return (styleName ?? "").Replace("GBalritro_", "");
        }

        private static void Log(string line)
        {
            Lines.Add(line);
            Diag.Log("DIAG tablenum：" + line);
        }

        private static void Flush()
        {
            try
            {
                string path = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                System.IO.File.WriteAllText(path, string.Join("\r\n", Lines.ToArray()), System.Text.Encoding.UTF8);
                // The marker is written only after the report, so its presence means the report is
                // complete.
                System.IO.File.WriteAllText(path + ".done", "ok", System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Diag.Log("TableNumberLab：写报告失败：" + ex.Message);
            }
        }
    }
}
