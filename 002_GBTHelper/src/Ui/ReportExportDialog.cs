/*
 * Shows a modal dialog that gathers a company name, standard name, standard number and save path
 * before the comment table is exported, and hands them back through Prompt's out parameters. The
 * constructor lays out four label and text-box rows with AddRow and prefills the name and number
 * from the caller. It makes the path box read-only, so the path changes only through Browse, which
 * opens a save-file dialog seeded from the current path. The OK handler keeps the dialog open
 * while the path is blank, but an empty company name is accepted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GBTHelper.Ui {

    /// <summary>
    /// 导出修改意见表前的确认对话框：填公司名称、标准名称/编号，选保存位置。
    /// 公司名称留空时，意见表的表头用下划线留给收表人补填（不阻止导出）。
    /// </summary>
    internal sealed class ReportExportDialog : Form {
        /// <summary>
        /// Static, so a single ToolTip instance is shared by every instance of this dialog.
        /// </summary>
        private static readonly ToolTip toolTip = new ToolTip();
        private readonly TextBox _company = new TextBox();
        private readonly TextBox _standardName = new TextBox();
        private readonly TextBox _standardNumber = new TextBox();
        private readonly TextBox _path = new TextBox();

        /// <param name="defaultFileName">默认保存路径（可在对话框里重新选择）。</param>
        /// <param name="standardName">标准名称默认值（来自封面）。</param>
        /// <param name="standardNumber">标准编号默认值（来自封面）。</param>
        public static bool Prompt(IWin32Window owner,
                                  string defaultFileName,
                                  string standardName,
                                  string standardNumber,
                                  out string companyName,
                                  out string name,
                                  out string number,
                                  out string path) {
            // All outputs start null, so a cancelled dialog returns false with nulls.
            companyName = name = number = path = null;
            using (ReportExportDialog dialog = new ReportExportDialog(defaultFileName, standardName, standardNumber)) {
                if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) != DialogResult.OK) {
                    return false;
                }
                // Values are trimmed; company, name and number may come back as empty strings.
                companyName = dialog._company.Text.Trim();
                name = dialog._standardName.Text.Trim();
                number = dialog._standardNumber.Text.Trim();
                path = dialog._path.Text.Trim();
                // A blank path yields false even after OK, though the OK handler normally blocks
                // closing in that case.
                return path.Length > 0;
            }
        }

        private ReportExportDialog(string defaultFileName, string standardName, string standardNumber) {
            Text = "GBTHelper — 导出修改意见表";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(560, 250);
            Font = new Font("Microsoft YaHei UI", 9F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;

            TableLayoutPanel root = new TableLayoutPanel {
                Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 6,
                Padding = new Padding(20, 18, 20, 10)
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 92f));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 86f));

            AddRow(root, 0, "公司名称", _company, null, "意见表表头用；留空则留下划线由收表人补填");
            // A null default becomes empty text.
            _standardName.Text = standardName ?? string.Empty;
            AddRow(root, 1, "标准名称", _standardName, null, "已从封面预填，可修改");
            _standardNumber.Text = standardNumber ?? string.Empty;
            AddRow(root, 2, "标准编号", _standardNumber, null, "已从封面预填，可修改");
            // Only this row gets a browse button, since it is the only call with a non-null
            // browseText.
            AddRow(root, 3, "保存位置", _path, "浏览…", "选择意见表的保存位置");

            Label note = new Label {
                Text = "确定后生成横向四列意见表（序号 / 章条编号 / 意见 / 处置）并自动打开。",
                ForeColor = Color.DimGray, Height = 24,
                TextAlign = ContentAlignment.MiddleLeft, Dock = DockStyle.Fill
            };
            root.Controls.Add(note, 0, 4);
            root.SetColumnSpan(note, 3);

            FlowLayoutPanel buttons = new FlowLayoutPanel {
                FlowDirection = FlowDirection.RightToLeft, WrapContents = false,
                Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0)
            };
            Button ok = new Button { Text = "导出", DialogResult = DialogResult.OK, Width = 96, Height = 30 };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Width = 96, Height = 30, Margin = new Padding(6, 0, 0, 0) };
            // With right-to-left flow the first control added sits rightmost, so Cancel is on the
            // right and Export to its left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            root.Controls.Add(buttons, 0, 5);
            root.SetColumnSpan(buttons, 3);

            // Four fixed field rows, a stretching note row, then a fixed button row.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));

            // Read-only, so the path changes only through Browse or the default passed in.
            _path.ReadOnly = true;
            _path.BackColor = Color.FromArgb(249, 250, 252);
            _path.Text = defaultFileName ?? string.Empty;

            // The button sets DialogResult to OK before Click runs; setting None here stops the
            // dialog closing while no path is chosen.
            ok.Click += delegate {
                if (_path.Text.Trim().Length == 0) {
                    MessageBox.Show(this, "请先选择保存位置。", "GBTHelper — 导出修改意见表", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    DialogResult = DialogResult.None;
                }
            };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(root);
        }

        /// <summary>
        /// Places the caption in column 0 and the box in column 1, adds a browse button in column 2
        /// only when browseText is given, and attaches the hint as a tooltip when it is non-empty.
        /// </summary>
        private void AddRow(TableLayoutPanel root, int row, string caption, TextBox box, string browseText, string hint) {
            Label label = new Label { Text = caption, TextAlign = ContentAlignment.MiddleLeft, Dock = DockStyle.Fill };
            root.Controls.Add(label, 0, row);
            box.Dock = DockStyle.Fill;
            box.Margin = new Padding(4, 7, 4, 3);
            root.Controls.Add(box, 1, row);
            if (browseText != null) {
                Button browse = new Button { Text = browseText, Width = 78, Height = 26, Margin = new Padding(2, 6, 0, 0) };
                browse.Click += delegate { Browse(); };
                root.Controls.Add(browse, 2, row);
            }
            if (!string.IsNullOrEmpty(hint)) {
                toolTip.SetToolTip(box, hint);
            }
        }

        private void Browse() {
            using (SaveFileDialog dialog = new SaveFileDialog()) {
                dialog.Filter = "Word 文档 (*.docx)|*.docx|所有文件 (*.*)|*.*";
                // Seeds the save dialog with the current file name and, if that folder exists, its
                // directory.
                dialog.FileName = Path.GetFileName(_path.Text);
                string dir = SafeDir(_path.Text);
                if (dir != null) {
                    dialog.InitialDirectory = dir;
                }
                // Asks before an existing file is replaced.
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    // Only an OK result replaces the path; cancelling leaves it unchanged.
                    _path.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Returns the folder only when it exists. A bare file name gives an empty folder and so
        /// null, and an unparsable path makes GetDirectoryName throw, which is caught as null. In
        /// both cases InitialDirectory keeps its default.
        /// </summary>
        private static string SafeDir(string path) {
            try {
                string dir = Path.GetDirectoryName(path);
                return Directory.Exists(dir) ? dir : null;
            } catch {
                return null;
            }
        }
    }
}
