/*
 * Shows the active rule set as a checkable list and lets the user toggle rules, reload or restore
 * the rule file, open the rule and template locations, re-extract templates, and set change-mark
 * and telemetry options. The constructor builds the controls first and then fills the list from
 * AppState.Rules. Reload and restore refresh that shared rule set and refill the list.
 * SaveAndClose copies each item's check state back onto its RuleDefinition, saves enabled states
 * and change-mark options, sets the telemetry flag, and closes the form with DialogResult.OK.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 规则管理界面：以列表展示当前生效的规则集，复选框表示启用。
    /// </summary>
    internal sealed class SettingsForm : Form
    {
        /// <summary>
        /// Re-read from AppState on every access, so after AppState.ReloadRules the next FillRules
        /// or save works on the new set rather than a cached one.
        /// </summary>
        private RuleSet Rules => AppState.Rules;

        private readonly ListView _list = new ListView();
        private readonly Label _pathLabel = new Label();
        private readonly CheckBox _chkMark = new CheckBox();
        private readonly ComboBox _cboColor = new ComboBox();
        private readonly CheckBox _chkFormatOnly = new CheckBox();
        private readonly CheckBox _chkTelemetry = new CheckBox();

        public SettingsForm(RuleSet rules)
        {
            // BuildUi must run before FillRules, because FillRules adds items to the columns and
            // check boxes that BuildUi configures on _list.
            BuildUi();
            FillRules();

            // The rules argument is used only for this parse-failure warning; the list itself
            // always shows AppState.Rules.
            if (rules != null && rules.ParseFailed)
            {
                MessageBox.Show(this,
                    "规则文件解析失败，已临时回退到内置默认规则：\r\n" + rules.FailureMessage +
                    "\r\n\r\n当前显示的是内置默认规则。请检查规则文件，或点「恢复内置默认规则」覆盖它。",
                    "GBTHelper — 规则文件有问题",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void BuildUi()
        {
            Text = "GBTHelper — 设置";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(820, 560);
            MinimumSize = new Size(700, 420);
            Font = new Font("Microsoft YaHei UI", 9F);
            Padding = new Padding(14);

            var note = new Label
            {
                Text = "勾选表示启用该检查规则（取消勾选后「全文体检」不再报告该规则发现的问题）。",
                Dock = DockStyle.Top,
                Height = 24
            };

            // Shows the rule file path and the template directory on two lines, so the user can
            // find them on disk.
            _pathLabel.Dock = DockStyle.Top;
            _pathLabel.Height = 42;
            _pathLabel.ForeColor = Color.DimGray;
            _pathLabel.Text = "规则文件：" + RuleSet.UserRulePath + "\r\n模板库目录：" + AppPaths.TemplateDir;

            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.CheckBoxes = true;
            _list.FullRowSelect = true;
            _list.GridLines = false;
            _list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _list.Columns.Add("规则", 200);
            _list.Columns.Add("类别", 60);
            _list.Columns.Add("严重度", 66);
            _list.Columns.Add("处置", 76);
            _list.Columns.Add("依据", 190);
            _list.Columns.Add("说明", 180);

            // Bottom strip for the action buttons; its Paint handler draws a one-pixel separator
            // line along the top edge.
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 52, BackColor = Color.FromArgb(250, 251, 253) };
            buttons.Paint += (s, e) =>
            {
                using (var p = new Pen(Color.FromArgb(224, 229, 236))) e.Graphics.DrawLine(p, 0, 0, buttons.Width, 0);
            };

            var btnOpen = MakeButton("打开规则文件", (s, e) => OpenPath(RuleSet.UserRulePath));
            var btnReload = MakeButton("重新加载规则", (s, e) => Reload());
            var btnRestore = MakeButton("恢复内置默认规则", (s, e) => RestoreDefaults());
            var btnTpl = MakeButton("打开模板目录", (s, e) => OpenPath(AppPaths.TemplateDir));
            var btnTplExtract = MakeButton("重新释放模板", (s, e) => ExtractTemplates());
            var btnSave = MakeButton("保存并关闭", (s, e) => SaveAndClose());

            // Left-flowing group for file and template actions. AutoSize with GrowAndShrink keeps
            // it as wide as its buttons.
            var leftBox = new FlowLayoutPanel
            {
                Dock = DockStyle.Left,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0, 10, 0, 8),
            };
            leftBox.Controls.Add(btnOpen);
            leftBox.Controls.Add(btnReload);
            leftBox.Controls.Add(btnRestore);
            leftBox.Controls.Add(btnTpl);
            leftBox.Controls.Add(btnTplExtract);

            // RightToLeft flow keeps the Save button against the right edge when the form is
            // resized.
            var rightBox = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(0, 10, 0, 8),
            };
            rightBox.Controls.Add(btnSave);
            buttons.Controls.Add(rightBox);
            buttons.Controls.Add(leftBox);

            // 「改动标记」选项：复选框 + 颜色下拉
            var markBar = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 32,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(0, 3, 0, 3),
            };
            _chkMark.Text = "修复后给改动处加颜色标记";
            _chkMark.AutoSize = true;
            // Checked is set before the CheckedChanged handler is attached, so this first value
            // does not fire it.
            _chkMark.Checked = MarkOptions.Enabled;
            _chkMark.Margin = new Padding(0, 6, 0, 0);
            var lblColor = new Label { Text = "颜色", AutoSize = true, Margin = new Padding(14, 7, 4, 0) };
            _cboColor.DropDownStyle = ComboBoxStyle.DropDownList;
            _cboColor.Width = 84;
            _cboColor.DrawMode = DrawMode.OwnerDrawFixed;
            _cboColor.ItemHeight = 18;
            // Items come from MarkOptions.ColorNames, so DrawColorItem can use the same index for
            // the name and for MarkOptions.HexOf. ColorIndex has to be a valid index into this
            // list when it is assigned below.
            _cboColor.Items.AddRange(MarkOptions.ColorNames);
            _cboColor.SelectedIndex = MarkOptions.ColorIndex;
            _cboColor.Margin = new Padding(0, 3, 0, 0);
            _cboColor.DrawItem += DrawColorItem;
            _chkFormatOnly.Text = "只改了格式/样式的段落也整段标记";
            _chkFormatOnly.AutoSize = true;
            _chkFormatOnly.Checked = MarkOptions.MarkFormatOnly;
            _chkFormatOnly.Margin = new Padding(18, 6, 0, 0);
            // The color choice and the format-only option only apply when marking is on, so they
            // follow the main check box.
            _chkMark.CheckedChanged += (s, e) =>
            {
                _cboColor.Enabled = _chkMark.Checked;
                _chkFormatOnly.Enabled = _chkMark.Checked;
            };
            // Initial sync, needed because the handler above only runs on later changes.
            _cboColor.Enabled = _chkMark.Checked;
            _chkFormatOnly.Enabled = _chkMark.Checked;
            markBar.Controls.Add(_chkMark);
            markBar.Controls.Add(lblColor);
            markBar.Controls.Add(_cboColor);
            markBar.Controls.Add(_chkFormatOnly);

            // 「匿名使用统计」开关（隐私：只上报版本/OS/设备名/启动事件，关掉就完全不发送）
            _chkTelemetry.Text = "匿名使用统计（仅上报版本、系统类型、设备名称与启动事件，不含任何文档内容）";
            _chkTelemetry.AutoSize = true;
            _chkTelemetry.Checked = GBTHelper.Update.Telemetry.Enabled;
            var telHint = new Label
            {
                Text = "关闭后不再发送任何统计请求；不影响升级检测与其它功能。",
                AutoSize = true,
                ForeColor = Color.DimGray,
                Margin = new Padding(14, 6, 0, 0)
            };
            var telBar = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 32,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(0, 3, 0, 3)
            };
            telBar.Controls.Add(_chkTelemetry);
            telBar.Controls.Add(telHint);

            // WinForms docks controls in reverse order of addition. The buttons panel (added last)
            // takes the bottom edge first. Then note, markBar, telBar and _pathLabel stack
            // downward from the top, and _list (added first) fills what is left.
            Controls.Add(_list);
            Controls.Add(_pathLabel);
            Controls.Add(telBar);
            Controls.Add(markBar);
            Controls.Add(note);
            Controls.Add(buttons);
        }

        /// <summary>自绘颜色下拉项：色块 + 名称。</summary>
        private void DrawColorItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Drawing the background first also paints the selection highlight. That is why
            // selected text is drawn in HighlightText below.
            e.DrawBackground();
            // Index is -1 when the combo has no item to draw, for example an empty selection area,
            // so only the background is painted then.
            if (e.Index < 0 || e.Index >= MarkOptions.ColorNames.Length) return;
            Color color;
            // If HexOf gives a string that FromHtml cannot parse, the swatch falls back to gray
            // and the item is still drawn.
            try { color = System.Drawing.ColorTranslator.FromHtml("#" + MarkOptions.HexOf(e.Index)); }
            catch { color = System.Drawing.Color.Gray; }
            // The swatch is 12 px wide, inset 3 px from the left, top and bottom. With ItemHeight
            // 18 it is 12×12, and the text starts 6 px to its right.
            var sw = new Rectangle(e.Bounds.Left + 3, e.Bounds.Top + 3, 12, e.Bounds.Height - 6);
            using (var b = new SolidBrush(color)) e.Graphics.FillRectangle(b, sw);
            using (var p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(150, 150, 150))) e.Graphics.DrawRectangle(p, sw);
            var textColor = (e.State & System.Windows.Forms.DrawItemState.Selected) == System.Windows.Forms.DrawItemState.Selected
                ? SystemColors.HighlightText : _cboColor.ForeColor;
            System.Windows.Forms.TextRenderer.DrawText(e.Graphics, MarkOptions.ColorNames[e.Index],
                _cboColor.Font, new Point(sw.Right + 6, e.Bounds.Top + 2), textColor);
        }

        private static Button MakeButton(string text, EventHandler onClick)
        {
            // Every button on this form, Save included, uses the secondary style.
            return UiFactory.MakeButton(text, onClick, isSecondary: true);
        }

        private void RestoreDefaults()
        {
            var confirm = MessageBox.Show(this,
                "将用加载项内置的默认规则覆盖：\r\n" + RuleSet.UserRulePath +
                "\r\n\r\n你对规则文件做过的自定义修改会全部丢失（覆盖前会自动留一份 .bak）。\r\n确认恢复吗？",
                "GBTHelper — 恢复内置默认规则",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);
            // Anything other than OK (Cancel or closing the box) leaves the rule file untouched.
            if (confirm != DialogResult.OK) return;

            try
            {
                var path = RuleSet.UserRulePath;
                if (File.Exists(path))
                {
                    // Backing up before writing keeps the old content even if the write below
                    // fails. Passing true replaces any earlier .bak, so only the latest backup
                    // remains.
                    File.Copy(path, path + ".bak", true);
                }
                var yaml = EmbeddedResources.ReadText("gbt_rules.yaml");
                // Written as UTF-8 without a byte order mark.
                File.WriteAllText(path, yaml, new UTF8Encoding(false));
                // The file is reloaded into AppState and the list is refilled, so the form shows
                // the restored rules and their count.
                AppState.ReloadRules();
                FillRules();
                MessageBox.Show(this,
                    "已恢复内置默认规则，共 " + AppState.Rules.Rules.Count + " 条。\r\n\r\n原文件备份为：" + path + ".bak",
                    "GBTHelper — 规则",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                    "恢复失败：" + ex.Message + "\r\n\r\n可稍后重试，或直接编辑规则文件。",
                    "GBTHelper — 规则",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void FillRules()
        {
            // Clearing first lets this be called again after reload or restore without duplicating
            // rows.
            _list.Items.Clear();
            foreach (var rule in Rules.Rules)
            {
                var item = new ListViewItem(rule.Title);
                item.SubItems.Add(rule.CategoryLabel);
                item.SubItems.Add(rule.SeverityLabel);
                item.SubItems.Add(rule.DecisionLabel);
                item.SubItems.Add(rule.Standard);
                // The description column prefers Reason and falls back to Message when Reason is
                // null or empty.
                item.SubItems.Add(string.IsNullOrEmpty(rule.Reason) ? rule.Message : rule.Reason);
                item.Checked = rule.Enabled;
                // The Tag keeps the RuleDefinition, so SaveAndClose maps each check box back to
                // its rule without relying on row order.
                item.Tag = rule;
                _list.Items.Add(item);
            }
        }

        private void Reload()
        {
            try
            {
                // Reload errors are caught so a bad rule file shows a message box instead of
                // escaping the click handler.
                AppState.ReloadRules();
                FillRules();
                MessageBox.Show(this,
                    "规则已重新加载，共 " + AppState.Rules.Rules.Count + " 条。",
                    "GBTHelper — 规则",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                    "重新加载失败：" + ex.Message + "\r\n\r\n可先「恢复内置默认规则」再试。",
                    "GBTHelper — 规则",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void ExtractTemplates()
        {
            // An exception from EnsureAll is reported in a message box instead of leaving the click
            // handler.
            try
            {
                // The message reports n, the count that EnsureAll returns.
                int n = TemplateLibrary.EnsureAll();
                MessageBox.Show(this,
                    "已释放 " + n + " 个模板到：\r\n" + AppPaths.TemplateDir,
                    "GBTHelper — 模板",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                    "释放模板失败：" + ex.Message,
                    "GBTHelper — 模板",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens a path in Explorer. A directory is opened directly, and an existing file is opened
        /// in its folder with the file selected via /select. Otherwise the parent directory is
        /// opened if it exists, and if it does not, nothing happens. Paths are quoted so spaces
        /// survive. Because the method is static, the error box has no owner window.
        /// </summary>
        private static void OpenPath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\""));
                    return;
                }
                if (File.Exists(path))
                {
                    Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\""));
                    return;
                }
                // 两者都不存在：退而求其次打开上级目录
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + dir + "\""));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开失败：" + ex.Message, "GBTHelper — 打开目录", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void SaveAndClose()
        {
            // 把勾选状态回写到规则对象
            foreach (ListViewItem item in _list.Items)
            {
                // Items whose Tag is not a RuleDefinition are skipped.
                var rule = item.Tag as RuleDefinition;
                if (rule != null) rule.Enabled = item.Checked;
            }
            // A false result only produces a warning. The in-memory Enabled flags set above stay
            // in effect for this session, and the form still closes.
            if (!Rules.SaveEnabledStates())
            {
                MessageBox.Show(this,
                    "规则的启用状态没能保存到磁盘（" + RuleSet.EnabledStatePath + "）。\r\n" +
                    "本次勾选在重启后会失效。",
                    "GBTHelper — 规则",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            // 保存「改动标记」选项
            MarkOptions.Enabled = _chkMark.Checked;
            // SelectedIndex is -1 when nothing is selected; Math.Max turns that into index 0.
            MarkOptions.ColorIndex = Math.Max(0, _cboColor.SelectedIndex);
            MarkOptions.MarkFormatOnly = _chkFormatOnly.Checked;
            string markErr;
            // As with the rule states, a save failure only warns. The MarkOptions values assigned
            // above remain in memory and the form still closes.
            if (!MarkOptions.Save(out markErr))
            {
                MessageBox.Show(this,
                    "「改动标记」设置没能保存到磁盘（" + MarkOptions.FilePath + "）。\r\n" +
                    "原因：" + markErr + "\r\n本次修改在重启后会失效。",
                    "GBTHelper — 改动标记",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            // 保存「匿名使用统计」开关
            GBTHelper.Update.Telemetry.Enabled = _chkTelemetry.Checked;
            // Setting DialogResult tells the caller that settings were applied before the form
            // closes.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
