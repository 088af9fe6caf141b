/*
 * Supplies the shared button and button-bar builders used by the add-in's windows, plus
 * UiThread.Post, which queues an action onto the UI thread through any open form that has a window
 * handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GBTHelper.Ui
{
    /// <summary>各窗口共用的按钮与按钮栏。</summary>
    internal static class UiFactory
    {
        /// <summary>
        /// The same blue as the style-group ribbon icons.
        /// </summary>
        private static readonly Color PrimaryBack = Color.FromArgb(24, 90, 190);

        public static Button MakeButton(string text, EventHandler onClick, bool primary = false, bool isSecondary = false)
        {
            // GrowOnly with an 88 × 28 minimum keeps short captions at 88 px wide and widens the
            // button for long ones.
            var button = new Button
            {
                Text = text,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                MinimumSize = new Size(88, 28),
                Height = 28,
                Margin = new Padding(0, 8, 8, 8),
                FlatStyle = primary ? FlatStyle.Flat : FlatStyle.System,
                UseVisualStyleBackColor = !primary,
            };
            // A primary button uses Flat style so its blue BackColor shows, and it has no border;
            // isSecondary only takes effect on non-primary buttons.
            if (primary)
            {
                button.BackColor = PrimaryBack;
                button.ForeColor = Color.White;
                button.FlatAppearance.BorderSize = 0;
            }
            else if (isSecondary)
            {
                button.ForeColor = Color.FromArgb(40, 48, 62);
            }
            if (onClick != null) button.Click += onClick;
            return button;
        }

        /// <summary>按钮从右往左排：第一个按钮在最右边。</summary>
        public static FlowLayoutPanel BuildButtonBar(params Button[] buttons)
        {
            var bar = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
                Padding = new Padding(8, 0, 0, 0),
            };
            foreach (Button button in buttons)
            {
                // Null entries are skipped, so callers can pass buttons that may not exist.
                if (button != null) bar.Controls.Add(button);
            }
            return bar;
        }
    }

    /// <summary>把工作线程上的结果交回界面线程。</summary>
    internal static class UiThread
    {
        public static void Post(Action action)
        {
            if (action == null) return;
            // The first form with a live handle is used; BeginInvoke queues the action to that
            // handle's thread and returns without waiting.
            foreach (Form form in Application.OpenForms)
            {
                if (form.IsHandleCreated && !form.IsDisposed)
                {
                    form.BeginInvoke(action);
                    return;
                }
            }
            // No window to marshal through: run it here.
            action();
        }
    }
}
