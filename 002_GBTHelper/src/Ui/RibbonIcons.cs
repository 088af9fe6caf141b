/*
 * Draws ribbon icons in code instead of loading image files. Get looks up the control id's label
 * in the embedded ribbon XML, draws a 32-pixel rounded square coloured by the id's group with one
 * or two label characters in white, and caches the bitmap by id. The label map is parsed once with
 * a regex and reused by both Get and DumpSheet. DumpSheet renders every labelled id into one PNG
 * so all icons can be checked together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 功能区图标：按控件 id 在代码里画（圆角色块 + 标签里的关键字），颜色按功能分组。
    /// </summary>
    internal static class RibbonIcons
    {
        /// <summary>
        /// Side length in pixels; the corner arcs, font sizes and sheet row height all derive from
        /// it.
        /// </summary>
        private const int Size = 32;
        /// <summary>
        /// Null until Labels is first read, then reused for every lookup.
        /// </summary>
        private static Dictionary<string, string> _labels;
        /// <summary>
        /// Case-insensitive like the label map, so ids that differ only in case share one image.
        /// </summary>
        private static readonly Dictionary<string, Image> Cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>功能区 XML 里每个控件 id 的标签。</summary>
        private static Dictionary<string, string> Labels
        {
            get
            {
                if (_labels != null) return _labels;
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string xml = EmbeddedResources.ReadText("GBTHelperRibbon.xml");
                // Only button and menu tags whose id attribute comes before label are captured;
                // for example, a button with id btnX and label 生成目录 maps btnX to 生成目录. A repeated
                // id keeps the last label.
                foreach (Match m in Regex.Matches(xml, "<(?:button|menu)\\b[^>]*\\bid=\"([^\"]+)\"[^>]*\\blabel=\"([^\"]*)\""))
                    map[m.Groups[1].Value] = m.Groups[2].Value;
                _labels = map;
                return map;
            }
        }

        public static Image Get(string controlId)
        {
            // A null id becomes the empty string so it can serve as a dictionary key.
            string id = controlId ?? string.Empty;
            Image image;
            if (Cache.TryGetValue(id, out image)) return image;
            string label;
            // An id missing from the XML is drawn with the glyph ?, and that image is cached like
            // any other.
            if (!Labels.TryGetValue(id, out label)) label = "?";
            image = Draw(id, label);
            Cache[id] = image;
            return image;
        }

        /// <summary>把全部图标排成一张对照表（图标 + id + 标签）存成 PNG，返回写了什么。</summary>
        public static string DumpSheet(string path)
        {
            var labels = new List<KeyValuePair<string, string>>(Labels);
            int rowHeight = Size + 8;
            // Rows are 40 px each plus 8 px, so 10 ids give a 560 × 408 sheet; Math.Max keeps the
            // height at least one row when there are no labels.
            using (var sheet = new Bitmap(560, Math.Max(1, labels.Count) * rowHeight + 8))
            using (Graphics g = Graphics.FromImage(sheet))
            using (var font = new Font("Microsoft YaHei UI", 9f))
            {
                g.Clear(Color.White);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                int y = 4;
                foreach (var kv in labels)
                {
                    g.DrawImage(Get(kv.Key), 8, y, Size, Size);
                    g.DrawString(kv.Key + "  " + kv.Value, font, Brushes.Black, Size + 16, y + 8);
                    y += rowHeight;
                }
                // The folder is created first because saving into a missing directory fails.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                sheet.Save(path, ImageFormat.Png);
            }
            return "已写入 " + labels.Count + " 个图标 → " + path;
        }

        private static Color ColorOf(string id)
        {
            // Checks run in this order and the first match wins, so btnDelStyle is blue (it
            // contains Style) rather than red.
            if (id.StartsWith("sty", StringComparison.OrdinalIgnoreCase) || id.IndexOf("Style", StringComparison.OrdinalIgnoreCase) >= 0) return Color.FromArgb(24, 90, 190);
            if (id.StartsWith("btnDel", StringComparison.OrdinalIgnoreCase) || id.StartsWith("mnuDelete", StringComparison.OrdinalIgnoreCase)) return Color.FromArgb(190, 60, 50);
            if (id.StartsWith("btnPage", StringComparison.OrdinalIgnoreCase) || id.StartsWith("mnuBuild", StringComparison.OrdinalIgnoreCase) || id == "btnBuildSkeleton") return Color.FromArgb(40, 140, 80);
            // For example, btnCheckAll contains Check and is drawn orange.
            if (id.IndexOf("Check", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("Issue", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("Report", StringComparison.OrdinalIgnoreCase) >= 0) return Color.FromArgb(200, 120, 20);
            if (id.IndexOf("Formula", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("Table", StringComparison.OrdinalIgnoreCase) >= 0 || id.IndexOf("Figure", StringComparison.OrdinalIgnoreCase) >= 0 || id == "btnShizhong") return Color.FromArgb(120, 70, 170);
            return Color.FromArgb(70, 78, 92);
        }

        /// <summary>标签里用来当图标字的部分：去掉「生成」「删除」等动词，取前一两个字。</summary>
        private static string GlyphOf(string label)
        {
            // Strips one leading verb, then everything from the first full-width or ASCII opening
            // parenthesis. For example, 生成目录（自动） becomes 目录, while 删除 alone strips to empty and
            // falls back to 删除.
            string s = Regex.Replace(label ?? string.Empty, "^(生成|删除|更新|修正|插入|按)", string.Empty);
            s = Regex.Replace(s, "[（(].*$", string.Empty).Trim();
            if (s.Length == 0) s = label ?? "?";
            return s.Length <= 2 ? s : s.Substring(0, 2);
        }

        private static Image Draw(string id, string label)
        {
            // The bitmap is handed to the cache and is not disposed here.
            var bmp = new Bitmap(Size, Size, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var path = new GraphicsPath())
            using (var brush = new SolidBrush(ColorOf(id)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.Clear(Color.Transparent);
                // r is the size of each arc's bounding box, giving 4-pixel corner radii; the shape
                // spans pixels 1 to 30 (Size - r - 2 + r).
                const int r = 8;
                path.AddArc(1, 1, r, r, 180, 90);
                path.AddArc(Size - r - 2, 1, r, r, 270, 90);
                path.AddArc(Size - r - 2, Size - r - 2, r, r, 0, 90);
                path.AddArc(1, Size - r - 2, r, r, 90, 90);
                path.CloseFigure();
                g.FillPath(brush, path);
                string glyph = GlyphOf(label);
                // Two characters use 10 px and a single one 15 px, both in pixel units so the
                // glyph fits the 32-pixel square.
                using (var font = new Font("Microsoft YaHei UI", glyph.Length > 1 ? 10f : 15f, FontStyle.Bold, GraphicsUnit.Pixel))
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.DrawString(glyph, font, Brushes.White, new RectangleF(0, 0, Size, Size), format);
                }
            }
            return bmp;
        }
    }
}
