/*
 * Shows a one-off, borderless, topmost notice in the bottom-right corner of the primary screen
 * announcing a newer version, with up to three release notes and action buttons. ShowFor is the
 * entry point: it builds the form, shows it non-modally and records the version as notified.
 * "View" closes the notice and opens the About window with the same update info. "Later" just
 * closes, and "Skip" (offered unless the update is forced) records the version as skipped first. A
 * timer closes the form after 30 seconds and is released when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GBTHelper.Ui;

namespace GBTHelper.Update
{
    /// <summary>
    /// 一次性更新通知窗：30 秒后自动关闭。
    /// </summary>
    internal sealed class UpdateToastForm : Form
    {
        private readonly UpdateInfo _info;
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread and may call Close directly.
        /// </summary>
        private readonly Timer _autoClose;

        private UpdateToastForm(UpdateInfo info)
        {
            _info = info;
            BuildUi();
            _autoClose = new Timer();
            _autoClose.Interval = 30000;
            // Stopping before Close keeps the tick from firing again while the form is closing.
            _autoClose.Tick += (s, e) =>
            {
                _autoClose.Stop();
                Close();
            };
            _autoClose.Start();
        }

        internal static void ShowFor(IWin32Window owner, UpdateInfo info)
        {
            // A null update shows nothing and does not mark any version as notified.
            if (info == null) return;
            try
            {
                var form = new UpdateToastForm(info);
                form.Show(owner);
                // Reached only if construction and Show did not throw; otherwise the version stays
                // unmarked and the exception is only logged.
                UpdateService.MarkNotified(info.Version);
            }
            catch (Exception ex)
            {
                Diag.Log("UpdateToastForm 显示失败：" + ex);
            }
        }

        private void BuildUi()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            Width = 380;

            var baseFont = SystemFonts.MessageBoxFont ?? SystemFonts.DefaultFont;

            var panel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.White,
                Padding = new Padding(14, 12, 14, 12)
            };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            panel.Controls.Add(new Label
            {
                Text = "发现新版本 " + _info.Version,
                AutoSize = true,
                Font = new Font(baseFont.FontFamily, baseFont.Size + 1.5F, FontStyle.Bold),
                ForeColor = Color.FromArgb(28, 36, 50),
                Margin = new Padding(0, 0, 0, 6)
            });

            panel.Controls.Add(new Label
            {
                Text = string.Format("当前 {0}  →  {1}", UpdateService.CurrentVersion, _info.Version),
                AutoSize = true,
                ForeColor = Color.FromArgb(96, 106, 124),
                Margin = new Padding(0, 0, 0, 8)
            });

            string notesText = string.Empty;
            int count = 0;
            // Caps the list at three bullets: with five notes the text gets three "· " lines plus
            // "…", while exactly three notes end the loop without the ellipsis.
            foreach (var n in _info.Notes)
            {
                if (count >= 3)
                {
                    notesText += "…" + Environment.NewLine;
                    break;
                }
                notesText += "· " + n + Environment.NewLine;
                count++;
            }
            // With no notes the label is omitted entirely rather than left empty.
            if (notesText.Length > 0)
            {
                panel.Controls.Add(new Label
                {
                    Text = notesText.TrimEnd(),
                    AutoSize = true,
                    MaximumSize = new Size(340, 0),
                    ForeColor = Color.FromArgb(54, 62, 76),
                    Margin = new Padding(0, 0, 0, 8)
                });
            }

            panel.Controls.Add(new Label
            {
                Text = "点「查看」在「关于」窗口里看详情、下载并安装。",
                AutoSize = true,
                ForeColor = Color.FromArgb(120, 128, 142),
                Margin = new Padding(0, 0, 0, 4)
            });

            // Right-to-left flow puts the first-added button, "View", at the far right.
            var actions = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 0)
            };

            var viewBtn = UiFactory.MakeButton("查看", OnViewClick, primary: false);
            var laterBtn = UiFactory.MakeButton("以后再说", (s, e) => Close(), primary: false);
            actions.Controls.Add(viewBtn);
            actions.Controls.Add(laterBtn);

            // A forced update gets no skip button, so it cannot be suppressed from this notice.
            if (!_info.Force)
            {
                var skipBtn = UiFactory.MakeButton("跳过此版本", (s, e) =>
                {
                    UpdateService.MarkSkipped(_info.Version);
                    Close();
                }, primary: false);
                actions.Controls.Add(skipBtn);
            }
            panel.Controls.Add(actions);

            Controls.Add(panel);
            // Sized from the laid-out panel plus 2 px for the one-pixel border drawn in OnPaint;
            // width never drops below 380.
            Height = panel.PreferredSize.Height + 2;
            Width = Math.Max(380, panel.PreferredSize.Width + 2);

            // Positioned 24 px in from the bottom-right of the primary screen's working area,
            // independent of the owner window.
            var work = Screen.PrimaryScreen.WorkingArea;
            Left = work.Right - Width - 24;
            Top = work.Bottom - Height - 24;
        }

        private void OnViewClick(object sender, EventArgs e)
        {
            // The notice closes before the About window opens, which receives no owner.
            Close();
            AboutForm.ShowWithUpdate(null, _info);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var pen = new Pen(Color.FromArgb(206, 214, 226)))
            {
                // Subtracting 1 keeps the right and bottom edges of the outline inside the client
                // area.
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cleanup errors are swallowed so base closing still runs.
            try { _autoClose.Stop(); _autoClose.Dispose(); } catch { }
            base.OnFormClosed(e);
        }
    }
}
