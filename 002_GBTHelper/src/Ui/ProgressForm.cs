/*
 * Shows progress for work that runs on the UI thread, through IProgressReporter. A caller creates
 * the form, calls Begin and ShowOnTop, then reports with Report, SetStage or SetMarquee while
 * working, and ends with Finish. Each of these pumps the message queue, so the window repaints and
 * a click on the abort button can set Cancelled. Report hands that flag back as false, and the
 * work stops only when the caller acts on it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 长任务的进度窗。任务在界面线程上跑，所以每次回报都处理一下消息，
    /// 好让窗口刷新、「中止」按钮能点。
    /// </summary>
    internal sealed class ProgressForm : Form, IProgressReporter
    {
        private readonly Label _stage = new Label();
        private readonly ProgressBar _bar = new ProgressBar();
        private readonly Button _cancel;

        public bool Cancelled { get; private set; }

        public ProgressForm(string title)
        {
            Text = "GBTHelper — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            Font = new Font("Microsoft YaHei UI", 9F);
            Padding = new Padding(14);
            ClientSize = new Size(420, 118);

            _stage.Dock = DockStyle.Top;
            _stage.Height = 28;
            _stage.Text = title + "…";
            _bar.Dock = DockStyle.Top;
            _bar.Height = 20;
            _bar.Minimum = 0;
            _bar.Maximum = 100;
            // The click only sets the flag and changes the text; nothing is interrupted until the
            // next Report returns false.
            _cancel = UiFactory.MakeButton("中止", (s, e) => { Cancelled = true; _stage.Text = "正在中止…"; });
            FlowLayoutPanel bar = UiFactory.BuildButtonBar(_cancel);
            bar.Dock = DockStyle.Bottom;
            Controls.Add(bar);
            Controls.Add(_bar);
            Controls.Add(_stage);
        }

        /// <summary>
        /// Resets Cancelled and the bar, so an abort from an earlier run does not carry over.
        /// </summary>
        public void Begin()
        {
            Cancelled = false;
            _bar.Style = ProgressBarStyle.Continuous;
            _bar.Value = 0;
        }

        public void ShowOnTop()
        {
            TopMost = true;
            if (!Visible) Show();
            Pump();
        }

        public void SetMarquee(bool marquee)
        {
            _bar.Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            Pump();
        }

        public void SetStage(string text)
        {
            _stage.Text = text ?? string.Empty;
            Pump();
        }

        public bool Report(int percent, string text)
        {
            // In marquee mode the value is left alone; otherwise percent is clamped, so 130 shows
            // as 100 and -5 as 0.
            if (_bar.Style != ProgressBarStyle.Marquee) _bar.Value = Math.Max(0, Math.Min(100, percent));
            if (!string.IsNullOrEmpty(text)) _stage.Text = text;
            Pump();
            return !Cancelled;
        }

        public void Finish(string text)
        {
            _bar.Style = ProgressBarStyle.Continuous;
            _bar.Value = 100;
            _stage.Text = text ?? string.Empty;
            // After Finish the abort button is disabled, so a late click can no longer set
            // Cancelled.
            _cancel.Enabled = false;
            Pump();
            Diag.Log("ProgressForm：" + Text + " —— " + _stage.Text);
        }

        private void Pump()
        {
            // Until the form is visible nothing is pumped, so reports made before ShowOnTop
            // process no messages.
            if (!Visible) return;
            Refresh();
            // DoEvents lets queued input, such as the abort click, be handled in the middle of the
            // task.
            Application.DoEvents();
        }
    }
}
