/*
 * Shows short notification windows. Toast.Show builds a ToastForm, places it at the bottom right
 * of the host's client area (or of the primary screen's working area) and shows it without taking
 * focus. The form closes itself when its timer fires or when any of its buttons is clicked.
 * ToastAction pairs a button label with an action that runs after the toast has closed. Enabled is
 * a global switch, and when it is off Show returns null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GBTHelper.Ui
{
    /// <summary>
    /// The kind only selects the colour of the stripe on the left edge.
    /// </summary>
    internal enum ToastKind
    {
        Success,
        SuccessWithWarn,
        Warning
    }

    /// <summary>提示条上的一个操作按钮。</summary>
    internal sealed class ToastAction
    {
        public readonly string Label;
        public readonly Action Run;

        public ToastAction(string label, Action run)
        {
            Label = label;
            Run = run;
        }
    }

    /// <summary>
    /// 轻提示条：不抢焦点，贴在宿主窗口右下角，到时自动关闭。关掉（Enabled=false）时
    /// Show 返回 null，调用方改用对话框。
    /// </summary>
    internal static class Toast
    {
        public static bool Enabled = true;

        public static ToastForm Show(IntPtr owner, ToastKind kind, string title, string text, int milliseconds, params ToastAction[] actions)
        {
            if (!Enabled) return null;
            // Null actions become an empty array, so the form's button loop always has a list to
            // walk.
            var form = new ToastForm(kind, title, text, milliseconds, actions ?? new ToastAction[0]);
            Control host = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
            // The form's size is fixed in its constructor, so it is known here; client coordinates
            // are converted to screen coordinates with a 16 px margin, for example right edge 1920
            // and width 360 give x = 1544.
            Rectangle area = host != null ? host.RectangleToScreen(host.ClientRectangle) : Screen.PrimaryScreen.WorkingArea;
            form.Location = new Point(area.Right - form.Width - 16, area.Bottom - form.Height - 16);
            // Owning the toast by the host's form keeps it above that window; a host that is not
            // inside a form is used as the owner itself.
            if (host != null) form.Show(host.FindForm() ?? (IWin32Window)host);
            else form.Show();
            Diag.Log("Toast：" + title + " —— " + text);
            return form;
        }
    }

    internal sealed class ToastForm : Form
    {
        private readonly Timer _close = new Timer();

        internal ToastForm(ToastKind kind, string title, string text, int milliseconds, ToastAction[] actions)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            Width = 360;
            Font = new Font("Microsoft YaHei UI", 9F);

            // Success is green, SuccessWithWarn amber, and Warning (or any other value) orange.
            Color accent = kind == ToastKind.Success ? Color.FromArgb(40, 140, 80)
                : kind == ToastKind.SuccessWithWarn ? Color.FromArgb(190, 140, 30)
                : Color.FromArgb(190, 90, 30);
            var stripe = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var titleLabel = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                Height = 26,
                Font = new Font(Font.FontFamily, Font.Size + 1.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(40, 48, 62),
                Padding = new Padding(12, 6, 8, 0),
            };
            var body = new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                Padding = new Padding(12, 4, 8, 4),
                ForeColor = Color.FromArgb(70, 78, 92),
            };
            // Laid out right to left, so Close sits rightmost and the action buttons follow to its
            // left in the order given.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(UiFactory.MakeButton("关闭", (s, e) => Close()));
            foreach (ToastAction action in actions)
            {
                ToastAction a = action;
                // Close runs before the action, so the toast is gone by the time the action opens
                // anything; an action with a null Run just closes.
                buttons.Controls.Add(UiFactory.MakeButton(a.Label, (s, e) => { Close(); if (a.Run != null) a.Run(); }, primary: true));
            }
            // Added in this order, the stripe takes the full left edge, the title and the buttons
            // take the top and bottom, and the body fills what remains.
            Controls.Add(body);
            Controls.Add(buttons);
            Controls.Add(titleLabel);
            Controls.Add(stripe);
            Height = 130;

            // Intervals under one second, including zero or negatives, become 1000 ms; the timer
            // starts here, so the lifetime counts from construction rather than from Show.
            _close.Interval = Math.Max(1000, milliseconds);
            _close.Tick += (s, e) => { _close.Stop(); Close(); };
            _close.Start();
        }

        /// <summary>
        /// Returning true lets the toast appear without pulling focus away from the document.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        protected override void Dispose(bool disposing)
        {
            // The close timer is disposed together with the form.
            if (disposing) _close.Dispose();
            base.Dispose(disposing);
        }
    }
}
