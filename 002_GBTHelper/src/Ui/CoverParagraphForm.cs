/*
 * Shows a modal dialog that collects cover paragraph settings (line spacing rule and value, space
 * before and after, alignment and scope) and returns them as a CoverParagraphSpec. Prompt builds
 * the form from the current spec, and the constructor maps that spec onto the controls through the
 * RuleValues and AlignValues tables. When OK is clicked, OnOk maps the selected indexes back
 * through the same tables. SyncEnabled keeps the spacing box enabled only for the two rules that
 * take a point value. Nothing is applied to a document here; the caller receives the spec and acts
 * on it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Ui {

    /// <summary>
    /// 自定义封面段落对话框：行距（五种规则）+ 段前/段后 + 对齐。
    /// 可选只改选中段落，或改封面首页（第 1 节）全部段落。
    /// </summary>
    internal sealed class CoverParagraphForm : Form {

        /// <summary>ShowDialog 返回 OK 后有效。</summary>
        internal CoverParagraphSpec Result { get; private set; }

        // Word 行距规则取值（WdLineSpacing）。
        private const int LineSpaceSingle = 0;
        private const int LineSpaceOneAndAHalf = 1;
        private const int LineSpaceDouble = 2;
        private const int LineSpaceAtLeast = 3;
        private const int LineSpaceExactly = 4;

        /// <summary>行距规则与下拉项的次序一一对应。</summary>
        private static readonly int[] RuleValues = {
            LineSpaceExactly,
            LineSpaceAtLeast,
            LineSpaceSingle,
            LineSpaceOneAndAHalf,
            LineSpaceDouble
        };

        /// <summary>
        /// Parallel to the alignment dropdown: index 0, keep as is, saves -1, and indexes 1 to 4
        /// save 0 to 3 for left, center, right and justify.
        /// </summary>
        private static readonly int[] AlignValues = { -1, 0, 1, 2, 3 };

        private readonly ComboBox _scope = new ComboBox();
        private readonly ComboBox _rule = new ComboBox();
        /// <summary>
        /// Enabled only for the fixed and minimum rules; see SyncEnabled.
        /// </summary>
        private readonly NumericUpDown _spacing = new NumericUpDown();
        private readonly NumericUpDown _before = new NumericUpDown();
        private readonly NumericUpDown _after = new NumericUpDown();
        private readonly ComboBox _align = new ComboBox();
        private readonly Label _hint = new Label();

        /// <summary>
        /// Returns true with spec set only when the dialog closes with OK; on cancel spec stays
        /// null. A null owner shows the dialog unowned, and the using block disposes the form after
        /// Result has been read.
        /// </summary>
        internal static bool Prompt(IWin32Window owner, CoverParagraphSpec current, bool inCover, out CoverParagraphSpec spec) {
            spec = null;
            using (CoverParagraphForm dlg = new CoverParagraphForm(current, inCover)) {
                if ((owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog()) != DialogResult.OK) {
                    return false;
                }
                spec = dlg.Result;
                return true;
            }
        }

        /// <summary>
        /// inCover only decides whether the hint adds the warning that the cursor is outside the
        /// cover.
        /// </summary>
        private CoverParagraphForm(CoverParagraphSpec current, bool inCover) {
            Text = "封面段落设置";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(468, 322);
            Font = new Font("Microsoft YaHei UI", 9F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            // A null spec is replaced by a default one so every control can still be seeded.
            if (current == null) {
                current = new CoverParagraphSpec();
            }

            TableLayoutPanel root = new TableLayoutPanel {
                Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 7,
                Padding = new Padding(20, 16, 20, 8), Margin = Padding.Empty
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 62f));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 96f));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 34f));
            // Rows 0 to 4 hold the five fields at a fixed height, row 5 gives the hint the
            // remaining space and row 6 holds the buttons.
            for (int i = 0; i < 5; i++) {
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
            }
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44f));

            // 第 1 行：范围，默认只改选中段落。
            _scope.DropDownStyle = ComboBoxStyle.DropDownList;
            _scope.FlatStyle = FlatStyle.System;
            _scope.Items.AddRange(new object[] { "只改选中段落", "封面首页（第 1 节，不动后文）" });
            // Scope always starts at selected paragraphs only; the incoming spec's WholeCover is
            // not read.
            _scope.SelectedIndex = 0;
            _scope.Margin = new Padding(0, 4, 8, 4);
            _scope.Dock = DockStyle.Fill;
            root.Controls.Add(MakeCaption("范围"), 0, 0);
            root.Controls.Add(_scope, 1, 0);
            root.SetColumnSpan(_scope, 3);

            // 第 2 行：行距规则 + 值。
            _rule.DropDownStyle = ComboBoxStyle.DropDownList;
            _rule.FlatStyle = FlatStyle.System;
            _rule.Items.AddRange(new object[] { "固定值（磅）", "最小值（磅）", "单倍行距", "1.5 倍行距", "2 倍行距" });
            // A rule not found in RuleValues falls back to index 0, the fixed-value rule.
            _rule.SelectedIndex = IndexOfRule(current.LineSpacingRule);
            _rule.Margin = new Padding(0, 4, 8, 4);
            _rule.Dock = DockStyle.Fill;
            // The handler is attached after the initial selection, so seeding SelectedIndex does
            // not run SyncEnabled before _spacing is configured; the constructor calls it once at
            // the end instead.
            _rule.SelectedIndexChanged += delegate { SyncEnabled(); };
            root.Controls.Add(MakeCaption("行距"), 0, 1);
            root.Controls.Add(_rule, 1, 1);
            // The spacing minimum is 1 pt while before and after allow 0, so a stored spacing of 0
            // shows as 1.
            root.Controls.Add(MakeNumber(current.LineSpacingPt, 1M, 500M, _spacing), 2, 1);
            root.Controls.Add(MakeUnit("磅"), 3, 1);

            // 第 3、4 行：段前、段后。
            root.Controls.Add(MakeCaption("段前"), 0, 2);
            root.Controls.Add(MakeNumber(current.SpaceBeforePt, 0M, 500M, _before), 1, 2);
            root.Controls.Add(MakeUnit("磅"), 2, 2);
            root.Controls.Add(MakeCaption("段后"), 0, 3);
            root.Controls.Add(MakeNumber(current.SpaceAfterPt, 0M, 500M, _after), 1, 3);
            root.Controls.Add(MakeUnit("磅"), 2, 3);

            // 第 5 行：对齐。
            _align.DropDownStyle = ComboBoxStyle.DropDownList;
            _align.FlatStyle = FlatStyle.System;
            _align.Items.AddRange(new object[] { "保持原样", "左对齐", "居中", "右对齐", "两端对齐" });
            _align.SelectedIndex = IndexOfAlign(current.Alignment);
            _align.Margin = new Padding(0, 4, 8, 4);
            _align.Dock = DockStyle.Fill;
            root.Controls.Add(MakeCaption("对齐"), 0, 4);
            root.Controls.Add(_align, 1, 4);

            _hint.Text = "改的是段落直接格式，会覆盖样式里的行距；「封面首页」只改第 1 节（封面那页），后文一律不动。\r\n（含封面表格里的文字）一起改。固定值小于字号会把字裁掉，9 磅字建议不低于 10 磅。"
                + (inCover ? string.Empty : "\r\n提示：当前光标不在封面（第 1 节），确认后仍会照常设置。");
            _hint.ForeColor = Color.FromArgb(0x5A, 0x60, 0x6C);
            _hint.Dock = DockStyle.Fill;
            _hint.AutoSize = false;
            _hint.Margin = new Padding(0, 10, 0, 0);
            root.Controls.Add(_hint, 0, 5);
            root.SetColumnSpan(_hint, 4);

            FlowLayoutPanel buttons = new FlowLayoutPanel {
                FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill,
                Margin = Padding.Empty, Padding = new Padding(0, 6, 0, 0)
            };
            Button ok = new Button {
                Text = "确定", DialogResult = DialogResult.OK, Width = 96,
                Height = Font.Height + 14, FlatStyle = FlatStyle.System, Margin = new Padding(8, 0, 0, 0)
            };
            Button cancel = new Button {
                Text = "取消", DialogResult = DialogResult.Cancel, Width = 96,
                Height = Font.Height + 14, FlatStyle = FlatStyle.System, Margin = new Padding(8, 0, 0, 0)
            };
            // The button has already set DialogResult to OK when Click fires, so OnOk can still
            // stop the dialog from closing.
            ok.Click += OnOk;
            // With right-to-left flow the first button added sits rightmost, so OK appears to the
            // right of Cancel.
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            root.Controls.Add(buttons, 0, 6);
            root.SetColumnSpan(buttons, 4);

            Controls.Add(root);
            // Enter goes through OK and its OnOk validation; Escape cancels.
            AcceptButton = ok;
            CancelButton = cancel;
            // Sets the initial enabled state of the spacing box for the seeded rule.
            SyncEnabled();
        }

        /// <summary>
        /// Linear search through RuleValues; an unlisted rule such as 7 returns 0, the fixed-value
        /// item.
        /// </summary>
        private static int IndexOfRule(int rule) {
            for (int i = 0; i < RuleValues.Length; i++) {
                if (RuleValues[i] == rule) {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// An unlisted alignment such as 5 returns 0, the keep-as-is item.
        /// </summary>
        private static int IndexOfAlign(int alignment) {
            for (int i = 0; i < AlignValues.Length; i++) {
                if (AlignValues[i] == alignment) {
                    return i;
                }
            }
            return 0;
        }

        private Label MakeCaption(string text) {
            return new Label {
                Text = text, AutoSize = false, Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = Color.FromArgb(0x3C, 0x42, 0x4E),
                Margin = new Padding(0, 0, 4, 0)
            };
        }

        private Label MakeUnit(string text) {
            return new Label {
                Text = text, AutoSize = false, Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.DimGray,
                Margin = Padding.Empty
            };
        }

        /// <summary>配置数值框：一位小数、步长 0.5，初值夹在取值范围内。</summary>
        private NumericUpDown MakeNumber(float value, decimal min, decimal max, NumericUpDown target) {
            target.DecimalPlaces = 1;
            target.Increment = 0.5M;
            target.Minimum = min;
            target.Maximum = max;
            // Clamps before assigning because NumericUpDown.Value throws outside Minimum..Maximum;
            // for example 600 becomes 500, and 0 in the spacing box becomes 1.
            target.Value = Math.Min(max, Math.Max(min, (decimal)value));
            target.TextAlign = HorizontalAlignment.Right;
            target.AutoSize = false;
            target.Height = Font.Height + 8;
            target.Width = 90;
            target.Margin = new Padding(0, 4, 8, 4);
            return target;
        }

        private void SyncEnabled() {
            // Math.Max turns SelectedIndex -1 into the first rule instead of an out-of-range
            // index.
            int rule = RuleValues[Math.Max(0, _rule.SelectedIndex)];
            bool hasValue = rule == LineSpaceExactly || rule == LineSpaceAtLeast;
            _spacing.Enabled = hasValue;
        }

        private void OnOk(object sender, EventArgs e) {
            // Same index-to-rule mapping and -1 guard as SyncEnabled.
            int rule = RuleValues[Math.Max(0, _rule.SelectedIndex)];
            // The spacing is read and stored even for single, 1.5 or double rules, where the box
            // is disabled.
            float value = (float)_spacing.Value;
            if (rule == LineSpaceExactly || rule == LineSpaceAtLeast) {
                if (value <= 0) {
                    MessageBox.Show(this, "行距固定值必须是大于 0 的磅值，例如 20。", "GBTHelper — 封面段落设置", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Resetting to None keeps the dialog open so the value can be corrected;
                    // Result stays unset.
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            // WholeCover is true only for the second scope item, the first section of the cover.
            Result = new CoverParagraphSpec {
                LineSpacingRule = rule,
                LineSpacingPt = value,
                SpaceBeforePt = (float)_before.Value,
                SpaceAfterPt = (float)_after.Value,
                Alignment = AlignValues[Math.Max(0, _align.SelectedIndex)],
                WholeCover = _scope.SelectedIndex == 1
            };
        }
    }
}
