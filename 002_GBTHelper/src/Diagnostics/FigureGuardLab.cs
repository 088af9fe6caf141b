/*
 * Runs a live check in Word of the guard that decides whether an empty paragraph is a figure
 * caption. It creates a blank document, inserts a generated picture, then calls
 * NumberFigureCaption first on an empty paragraph below the picture and then on an empty paragraph
 * under plain body text. The check passes only if the first call succeeds and the second is
 * refused. Every result goes through Log, and Flush writes the collected lines out after the
 * document is closed.
 */
using GBTHelper.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 「这是不是插图的图注」判据的实机实验。
    ///
    /// 两件事：
    ///  1. 在有插图的版面里，图下方空段点「图编号」应当真的插下编号；
    ///  2. 在没有图片的正文里，空段点「图编号」应当被拦下。
    ///
    /// 两件事必须一起成立，判据才算通过。
    /// </summary>
    internal static class FigureGuardLab
    {
        /// <summary>
        /// Static, so it holds every logged line until Flush writes them as the report.
        /// </summary>
        private static readonly List<string> Lines = new List<string>();

        public static void Run()
        {
            dynamic app = WordBridge.Application;
            dynamic doc = null;
            int dummy;
            string n;
            try
            {
                doc = app.Documents.Add();
                // dummy receives the style count that is logged next.
                WordBridge.EnsureStandardStyles(doc, true, out dummy, out n);
                Log("样式库：" + dummy);

                string image = MakeImage();

                // —— 第一件：图下方的空段 ——
                dynamic s1 = app.Selection;
                // 6 moves the selection to the end of the document.
                s1.EndKey(6);
                s1.Style = "GBalritro_标准正文";
                s1.TypeText("正文之前的一段。");
                s1.TypeParagraph();
                // The picture is embedded at the selection rather than linked to the temp file.
                doc.InlineShapes.AddPicture(image, false, true, s1.Range);
                s1.EndKey(6);
                s1.TypeParagraph();

                string cap1;
                bool ok1 = WordBridge.NumberFigureCaption(out cap1);
                // The new empty paragraph under the picture is the last one, so the paragraph
                // count is its index.
                int idx = (int)doc.Paragraphs.Count;
                string styleName1 = WordBridge.GetParagraphStyleName(doc, idx) ?? "";
                // ListString is the number Word actually shows, so it proves the numbering was
                // applied.
                string number1 = Convert.ToString(doc.Paragraphs[idx].Range.ListFormat.ListString) ?? "";
                Log("① 图下方空段点「图编号」：ok=" + ok1 + " 编号=" + number1.Trim() + " 样式=" + styleName1.Replace("GBalritro_", "") + (ok1 ? "" : " 原因=" + cap1));

                // —— 给编号好的图注补上题目 ——
                if (ok1) WordBridge.SetParagraphText(doc, idx, "装置连接示意");

                // —— 第二件：没有图片 ——（必须确实被拦下）
                s1.TypeParagraph();
                s1.Style = "GBalritro_标准正文";
                s1.TypeText("这里只是正文，上面没有图。");
                s1.TypeParagraph();
                bool okBody = WordBridge.NumberFigureCaption(out cap1);
                // On refusal cap1 holds the reason, and flattening its line breaks keeps it on one
                // report line.
                string body = (cap1 ?? "").Replace("\r", " ").Replace("\n", " ");
                Log("② 正文空段点「图编号」：ok=" + okBody + "（应为 False）｜" + body);

                Log(ok1 && !okBody
                    ? "判据：有图能编号、没图被拦下 —— 通过"
                    : "判据：不一致 —— 不通过");
            }
            catch (Exception ex)
            {
                Log("实验异常：" + ex.Message);
            }
            finally
            {
                // Close(0) discards changes, and its own try lets Flush still run if closing
                // fails.
                try { if (doc != null) doc.Close(0); }
                catch (Exception ex) { Log("关文档失败：" + ex.Message); }
                Flush();
            }
        }

        /// <summary>造一张最小的 PNG（一条黑边白底的小框）。</summary>
        private static string MakeImage()
        {
            // The fixed temp path is overwritten on each run.
            string abs = Path.Combine(Path.GetTempPath(), "gbth_guard_figure.png");
            using (var bmp = new Bitmap(120, 70))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 2, 2, 116, 66);
                bmp.Save(abs, ImageFormat.Png);
            }
            return abs;
        }

        private static void Log(string line)
        {
            Lines.Add(line);
            Diag.Log("DIAG figureguard：" + line);
        }

        private static void Flush()
        {
            try
            {
                string outPath = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                // Without this variable the results reach only Diag.
                if (string.IsNullOrEmpty(outPath)) return;
                File.WriteAllText(outPath, string.Join("\r\n", Lines.ToArray()), Encoding.UTF8);
                // The marker is written after the report, so its presence means the report is
                // complete.
                File.WriteAllText(outPath + ".done", "ok", Encoding.UTF8);
            }
            catch (Exception ex) { Diag.Log("FigureGuardLab：写报告失败：" + ex.Message); }
        }
    }
}
