/*
 * Draws a small placeholder PNG in the temp folder, caches its path in a static field and redraws
 * it if the file is gone. It then inserts that image into the active Word document through
 * late-bound COM calls, numbers a figure caption via WordBridge, and writes caption text to a
 * saved paragraph index. Errors are logged, not thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        private static string _figurePath;

        private static string EnsureFigureImage()
        {
            // The cached path is reused only while the file still exists; otherwise the image is
            // redrawn and the file overwritten.
            if (!string.IsNullOrEmpty(_figurePath) && File.Exists(_figurePath)) return _figurePath;

            string path = Path.Combine(Path.GetTempPath(), "gbth_lab_figure.png");
            using (Bitmap bmp = new Bitmap(160, 90))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 4, 4, 152, 82);
                g.DrawLine(Pens.Gray, 4, 4, 156, 86);
                bmp.Save(path, ImageFormat.Png);
            }
            _figurePath = path;
            return path;
        }

        private static void AddFigure(dynamic app)
        {
            try
            {
                dynamic doc = app.ActiveDocument;
                dynamic sel = app.Selection;
                sel.Style = "GBalritro_标准正文";
                doc.InlineShapes.AddPicture(EnsureFigureImage(), false, true, sel.Range);
                sel.EndKey(6);
                sel.TypeParagraph();

                // The count is read before the caption is numbered, so the later SetParagraphText
                // targets this index rather than any paragraph the numbering adds.
                int imagePara = (int)doc.Paragraphs.Count;
                string label;
                // On failure, label holds the text that gets logged.
                if (!WordBridge.NumberFigureCaption(out label))
                {
                    Log("图编号失败：" + label);
                    return;
                }
                WordBridge.SetParagraphText(doc, imagePara, "装置连接示意");
            }
            catch (Exception ex) { Log("插图失败：" + ex.Message); }
        }
    }
}
