/*
 * Scales WinForms layouts designed at 96 DPI up to the screen's DPI by multiplying control
 * positions and sizes, while fonts are left alone. The factor is measured once, on first access,
 * and cached in _scale. Sc applies it to single values, and Apply walks a form's control tree with
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GBTHelper.Setup
{
    /// <summary>
    /// DPI 缩放。老程序在高分屏上最常见的问题：在 100% 缩放下开发，按钮挤到看不清字。
    ///
    /// 这里只把窗体和控件的尺寸统一乘上 系统DPI/96，字体交给操作系统处理，避免双重缩放。
    /// </summary>
    internal static class Dpi
    {
        /// <summary>
        /// A negative value marks the factor as not measured yet.
        /// </summary>
        private static float _scale = -1f;

        public static float Scale
        {
            get
            {
                if (_scale < 0f)
                {
                    float dpi = 96f;
                    try
                    {
                        // A Graphics for the zero handle reads the desktop's DPI; any failure
                        // keeps the 96 default.
                        using (var g = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            if (g.DpiY > 0f) dpi = g.DpiY;
                        }
                    }
                    catch { }
                    if (dpi <= 0f) dpi = 96f;
                    // For example, 144 DPI gives 144 / 96 = 1.5.
                    _scale = dpi / 96f;
                }
                return _scale;
            }
        }

        public static int Sc(int value)
        {
            // AwayFromZero rounds midpoints up, so 10 at 1.25 gives 12.5, which becomes 13 rather
            // than the banker's 12; 75 at 1.25 gives 93.75, which becomes 94.
            return (int)Math.Round(value * Scale, MidpointRounding.AwayFromZero);
        }

        public static float Sc(float value)
        {
            return value * Scale;
        }

        /// <summary>
        /// 把已经按 96 DPI 排好版的窗体整体放大。
        /// 已放大过的窗体不会再放（Tag 作标记），避免重复。
        /// </summary>
        public static void Apply(Form form)
        {
            float f = Scale;
            // The small tolerance treats float noise at 100% as no scaling.
            if (f <= 1.001f) return;
            // The marker string overwrites any Tag the form already had.
            if (form.Tag as string == "gbt-dpi-scaled") return;
            form.Tag = "gbt-dpi-scaled";

            form.SuspendLayout();
            try
            {
                form.ClientSize = new Size(Sc(form.ClientSize.Width), Sc(form.ClientSize.Height));
                ScaleChildren(form, f);
            }
            finally
            {
                form.ResumeLayout(true);
            }
            form.PerformLayout();
        }

        private static void ScaleChildren(Control parent, float f)
        {
            foreach (Control c in parent.Controls)
            {
                // Only AutoSize labels and link labels keep their own size; other AutoSize
                // controls still get explicit bounds.
                bool autoSized = c.AutoSize && (c is Label || c is LinkLabel);
                var pos = new Point(Sc(c.Left), Sc(c.Top));

                if (autoSized)
                {
                    // 自动尺寸控件只挪位置，尺寸由 WinForms 自己算
                    c.Location = pos;
                }
                else
                {
                    c.Bounds = new Rectangle(pos, new Size(Sc(c.Width), Sc(c.Height)));
                }

                // Recurses into containers, because child coordinates are relative to their parent
                // and must be scaled too.
                if (c.Controls.Count > 0) ScaleChildren(c, f);
            }
        }
    }
}
