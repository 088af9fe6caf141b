/*
 * Shows the issues from one check run as a grid with a detail pane below it, and lets the user act
 * on those issues in the open Word document. The constructor builds the layout and adds one row
 * per issue, keeping the Issue object in the row's Tag. Selection, detail and action code all read
 * the issue back through that Tag. Before any action selects in or changes the document,
 * TargetDocument checks that the active document is the one the report was made from. Fixes change
 * the Issue objects in place, and RefreshData then refills the grid from them while keeping the
 * focused row. When the report was cancelled, the grid can still be read but both fix buttons are
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Reporting;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    /// <summary>
    /// GB/T 标准研读助手 —— 修改意见清单窗口。
    /// </summary>
    internal sealed class IssueListForm : Form
    {
        /// <summary>
        /// May be null; every method that reads it checks for null or goes through TargetDocument,
        /// which returns null when it is missing.
        /// </summary>
        private readonly CheckReport _report;
        private readonly DataGridView _grid = new DataGridView();
        private readonly Label _summary = new Label();
        private readonly Label _hint = new Label();
        private readonly Label _banner = new Label();
        private readonly SplitContainer _split = new SplitContainer();
        private readonly Label _detailTitle = new Label();
        private readonly TextBox _detailText = new TextBox();

        public IssueListForm(CheckReport report)
        {
            // Order matters: BuildUi must create the grid columns before FillRows adds rows, and
            // UpdateDetail reads the grid's current row, so it runs last.
            _report = report;
            BuildUi();
            FillRows();
            UpdateSummary();
            UpdateDetail();
        }

        /// <summary>
        /// 取当前文档，并核对它是不是体检时的那一份。不是就明确拒绝——
        /// 鼠标已离开原文档时，「全部自动修复」不能改到别的文档上去。
        /// </summary>
        private dynamic TargetDocument()
        {
            // Three checks in turn: no active document, no report, or a document that differs from
            // the report. Each one shows its own warning and returns null, and callers simply
            // return when they get null.
            dynamic doc = WordBridge.ActiveDocument();
            if (doc == null)
            {
                MessageBox.Show(this,
                    "当前没有打开的文档。\r\n\r\n先在 Word 里打开要体检的文档，再回来重试。",
                    "GBTHelper — 没有打开的文档",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            if (_report == null)
            {
                MessageBox.Show(this,
                    "暂无体检结果。\r\n\r\n请先执行「全文体检」，再回来重试。",
                    "GBTHelper — 暂无体检结果",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            if (!WordBridge.SameDocument(doc, _report.DocumentPath, _report.DocumentName))
            {
                // An unsaved document has no path, so the message names it by document name
                // instead.
                string want = string.IsNullOrEmpty(_report.DocumentPath)
                    ? "「" + _report.DocumentName + "」（未保存的文档）"
                    : "「" + _report.DocumentPath + "」";
                MessageBox.Show(this,
                    "这份问题清单是针对 " + want + " 做的，当前文档不是它。\r\n\r\n" +
                    "为了避免把 A 文档的问题改到 B 文档上，本次操作已取消。\r\n" +
                    "请切换回原文档，或对当前文档重新执行「全文体检」。",
                    "GBTHelper — 文档不匹配",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            return doc;
        }

        // ---------------------------------------------------------------- UI

        private void BuildUi()
        {
            Text = "GBTHelper — 修改意见清单";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1180, 720);
            MinimumSize = new Size(900, 520);
            Font = new Font("Microsoft YaHei UI", 9f);
            // Kept on top so the list stays visible while the user works in the document after
            // locating a paragraph.
            TopMost = true;

            _summary.Dock = DockStyle.Top;
            _summary.Height = 34;
            _summary.Padding = new Padding(12, 9, 12, 0);
            _summary.TextAlign = ContentAlignment.MiddleLeft;

            // ---- 底部按钮区：左一组 / 右一组，间距统一，不贴边也不挤在一起。
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 54;
            buttons.BackColor = Color.FromArgb(250, 251, 253);
            buttons.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen pen = new Pen(Color.FromArgb(224, 229, 236)))
                {
                    e.Graphics.DrawLine(pen, 0, 0, buttons.Width, 0);
                }
            };

            FlowLayoutPanel left = new FlowLayoutPanel();
            left.Dock = DockStyle.Left;
            left.FlowDirection = FlowDirection.LeftToRight;
            left.WrapContents = false;
            left.AutoSize = true;
            left.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            left.Padding = new Padding(10, 10, 0, 8);

            // True only for a report that exists and was cancelled; it disables both fix buttons
            // and shows the banner.
            bool report_only_view = _report != null && _report.Cancelled;

            // “处理选中”会实际改动文档，体检被中止时整份结果已经作废，不允许用它动文档。
            Button handleButton = MakeButton("处理选中", delegate { HandleSelected(); });
            // Both fix buttons are kept in variables, unlike the others, so they can be disabled
            // just below.
            Button fixAllButton = MakeButton("全部自动修复", delegate { FixAllAutoFixable(); });
            if (report_only_view) { handleButton.Enabled = false; fixAllButton.Enabled = false; }

            left.Controls.Add(MakeButton("上一条", delegate { MoveSelection(-1); }));
            left.Controls.Add(MakeButton("下一条", delegate { MoveSelection(1); }));
            left.Controls.Add(MakeButton("定位到段落", delegate { LocateSelected(); }));
            left.Controls.Add(handleButton);
            left.Controls.Add(fixAllButton);
            left.Controls.Add(MakeButton("清除改动标记", delegate { ClearMarks(); }));
            left.Controls.Add(MakeButton("导出意见表", delegate { ExportReport(); }));

            FlowLayoutPanel right = new FlowLayoutPanel();
            right.Dock = DockStyle.Right;
            right.FlowDirection = FlowDirection.RightToLeft;
            right.WrapContents = false;
            right.AutoSize = true;
            right.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            right.Padding = new Padding(0, 10, 10, 8);

            // The right panel flows right to left, so Close ends up at the far right edge and
            // Refresh sits to its left.
            right.Controls.Add(MakeButton("关闭", delegate { Close(); }));
            right.Controls.Add(MakeButton("刷新", delegate { RefreshData(); }));

            // Right is added before left so that left is docked first and right takes the
            // remaining space at the edge.
            buttons.Controls.Add(right);
            buttons.Controls.Add(left);

            // 操作提示可能是一行，也可能带着警告变成两行；
            // 用 AutoSize + 顶部停靠，高度随内容变化。
            _hint.Dock = DockStyle.Top;
            _hint.AutoSize = true;
            _hint.MinimumSize = new Size(0, 26);
            _hint.Padding = new Padding(12, 4, 12, 4);
            _hint.ForeColor = Color.DimGray;
            // Built once, so a change to mark settings made while the window is open is not
            // reflected until the window is reopened.
            _hint.Text = BuildHint();

            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Multi-select lets "处理选中" act on several rows at once; the detail pane always follows
            // only the focused row.
            _grid.MultiSelect = true;
            _grid.ReadOnly = true;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.BackgroundColor = Color.White;
            _grid.ColumnHeadersDefaultCellStyle.Font = new Font("Microsoft YaHei UI", 9f, FontStyle.Bold);
            _grid.EnableHeadersVisualStyles = false;
            _grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 244, 250);
            _grid.CellDoubleClick += delegate(object s, DataGridViewCellEventArgs e)
            {
                // A negative row index means the header was double-clicked, which must not trigger
                // a jump.
                if (e.RowIndex >= 0) LocateSelected();
            };
            // Deferred because the selection event can fire while the grid is still in the middle
            // of changing the selection.
            _grid.SelectionChanged += delegate(object s, EventArgs e) { RefreshDetailDeferred(); };

            // The widths here act only as fill weights, because the grid fills its width; column 0
            // holds the 1-based ordinal text that CurrentOrdinal parses back.
            _grid.Columns.Add(MakeColumn("序号", 46, false));
            _grid.Columns.Add(MakeColumn("状态", 82, false));
            _grid.Columns.Add(MakeColumn("严重度", 62, false));
            _grid.Columns.Add(MakeColumn("类别", 54, false));
            _grid.Columns.Add(MakeColumn("章条", 72, false));
            _grid.Columns.Add(MakeColumn("问题", 260, false));
            _grid.Columns.Add(MakeColumn("建议", 210, false));
            _grid.Columns.Add(MakeColumn("处置", 72, false));
            _grid.Columns.Add(MakeColumn("依据", 160, false));

            // 体检被中止时，这份清单对应的是一份不完整的体检 —— 必须明确提示，
            // 不能让用户把它当成一份完整的“看过了，没问题”去定稿。
            _banner.Dock = DockStyle.Top;
            _banner.AutoSize = true;
            _banner.MinimumSize = new Size(0, 32);
            _banner.Padding = new Padding(12, 8, 12, 8);
            _banner.BackColor = Color.FromArgb(255, 243, 224);
            _banner.ForeColor = Color.FromArgb(180, 83, 9);
            _banner.Font = new Font("Microsoft YaHei UI", 9f, FontStyle.Bold);
            _banner.Text =
                "⚠ 本次体检已被中止，以下结果不完整（部分规则尚未执行）。\r\n" +
                "请重新执行「全文体检」；在补一次完整的体检之前，修复按钮不可用。";
            // Shown only for a cancelled report, matching the disabled fix buttons.
            _banner.Visible = report_only_view;

            // SplitContainer 取代旧版硬写死的两段坐标：窗口/分辨率/缩放任意变化
            // 都还是同一套布局，用户也可以自己拖动上下两块的分割线。
            _split.Orientation = Orientation.Horizontal;
            _split.Dock = DockStyle.Fill;
            _split.SplitterWidth = 6;
            _split.Size = ClientSize;     // 先给出足够的尺寸，下面的最小高度才放得下
            _split.Panel1MinSize = 160;   // 清单表格：工具条 + 至少几行
            // Together with SplitterWidth 6, these minimums bound SplitterDistance; OnShown checks
            // its value against them before assigning it.
            _split.Panel2MinSize = 120;   // 详情框：标题 + 至少几行
            // 窗口增大时多给表格、详情框保持大小。
            _split.FixedPanel = FixedPanel.Panel2;
            _split.BackColor = Color.FromArgb(224, 229, 236);
            _split.Panel1.Controls.Add(_grid);
            _split.Panel2.Controls.Add(BuildDetailPanel());

            // 放置顺序：先加进去的后停靠。Fill 必须最先加，否则它会占据整个工作区、
            // 把其余几块全部盖住，清单里也就连一行都看不到。
            Controls.Add(_split);
            Controls.Add(_hint);
            Controls.Add(_summary);
            Controls.Add(_banner);
            // With this order, the bottom buttons and the top banner dock first, then the summary
            // and hint stack beneath the banner, and the split fills what is left.
            Controls.Add(buttons);
        }

        /// <summary>底部「选中条目的详情」面板：只读、可滚动；上方是清单，下方是这块</summary>
        private Control BuildDetailPanel()
        {
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            panel.BackColor = Color.FromArgb(248, 250, 253);
            // Draws a one-pixel rule along the top edge, matching the rule on the button bar.
            panel.Paint += delegate(object s, PaintEventArgs e)
            {
                using (Pen pen = new Pen(Color.FromArgb(224, 229, 236)))
                {
                    e.Graphics.DrawLine(pen, 0, 0, panel.Width, 0);
                }
            };

            _detailTitle.Font = new Font("Microsoft YaHei UI", 9f, FontStyle.Bold);
            _detailTitle.AutoSize = false;
            _detailTitle.Dock = DockStyle.Top;
            _detailTitle.Padding = new Padding(12, 5, 12, 5);
            // A fixed height of the font height plus 14 leaves room for the 5-pixel top and bottom
            // padding; AutoEllipsis cuts long titles instead of wrapping them.
            _detailTitle.Height = _detailTitle.Font.Height + 14;
            _detailTitle.AutoEllipsis = true;
            _detailTitle.ForeColor = Color.FromArgb(31, 56, 100);
            _detailTitle.Text = "选中条目的详情";

            _detailText.Dock = DockStyle.Fill;
            _detailText.Multiline = true;
            _detailText.ReadOnly = true;
            _detailText.BorderStyle = BorderStyle.None;
            _detailText.ScrollBars = ScrollBars.Vertical;
            _detailText.BackColor = Color.FromArgb(248, 250, 253);
            _detailText.Font = new Font("Microsoft YaHei UI", 9f);
            _detailText.ForeColor = Color.FromArgb(48, 52, 58);
            // Multiline, read-only and with vertical scroll only, so long explanations wrap to the
            // pane width.
            _detailText.WordWrap = true;

            // 文本框贴底、底部留一点呼吸空间；标题固定在顶端
            Panel inset = new Panel();
            inset.Dock = DockStyle.Fill;
            inset.Padding = new Padding(12, 0, 12, 8);
            inset.Controls.Add(_detailText);

            // The Fill inset is added before the Top title, so the title docks first and the text
            // box takes the rest.
            panel.Controls.Add(inset);
            panel.Controls.Add(_detailTitle);
            return panel;
        }

        /// <summary>窗口真正显示出来后才能取到分割面板的实际高度。</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // 先按「标题 + 约 8 行文字」给出详情框的建议高度，剩余空间全部留给清单。
            try
            {
                // Wants at least 190 px for the detail pane. E.g. with a 30 px title and 17 px
                // text lines, 30 + 136 + 24 = 190.
                int wanted = Math.Max(190, _detailTitle.Height + _detailText.Font.Height * 8 + 24);
                int min_gap = _split.Panel1MinSize + 40;  // 先保证清单至少能显示三四行，再缩详情框
                // E.g. with a 560 px split: min_gap = 160 + 40 = 200 and maxDist = max(200, 560 -
                // 190) = 370. Since 370 < 560 - 120 - 6 = 434, the splitter is set to 370.
                int maxDist = Math.Max(min_gap, _split.Height - wanted);
                // The distance is assigned only if it leaves Panel2 its minimum; otherwise the
                // default split stays, because an out-of-range value would throw.
                if (maxDist < _split.Height - _split.Panel2MinSize - _split.SplitterWidth)
                {
                    _split.SplitterDistance = maxDist;
                }
            }
            catch (Exception ex)
            {
                Diag.Log("IssueListForm：设置详情框高度失败（保持默认）：" + ex.Message);
            }

            // Runs again now that the pane has its final size, so the first detail text is laid
            // out in it.
            UpdateDetail();
        }

        private string BuildHint()
        {
            string line = "双击或按「定位到段落」跳到原文（清单窗口会留在最前面）。";
            if (MarkOptions.Enabled)
            {
                line += "插件改动过的地方会用「" + MarkOptions.CurrentColorName +
                        "」色标出，定稿前点「清除改动标记」恢复原色。";
            }

            // Without warnings only the base line is returned; with warnings, all of them go on
            // one line joined by full-width spaces, and the base line follows on a new line.
            if (_report == null || _report.Warnings.Count == 0)
                return line;

            System.Text.StringBuilder warn = new System.Text.StringBuilder();
            warn.Append("⚠ ");
            for (int i = 0; i < _report.Warnings.Count; i++)
            {
                if (i > 0) warn.Append("　");
                warn.Append(_report.Warnings[i]);
            }
            warn.AppendLine();
            warn.Append(line);
            return warn.ToString();
        }

        private static DataGridViewTextBoxColumn MakeColumn(string title, int width, bool fill)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.HeaderText = title;
            // Column widths are handled as relative fill weights, not pixels, because the grid
            // uses Fill sizing.
            column.FillWeight = width;
            // Not sortable, so the row order stays equal to the report order and row index + 1
            // equals the ordinal in column 0.
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            return column;
        }

        private static Button MakeButton(string text, EventHandler onClick)
        {
            return UiFactory.MakeButton(text, onClick, false);
        }

        // ------------------------------------------------------------- 数据

        private void FillRows()
        {
            // Clearing first lets RefreshData call this again without duplicating rows.
            _grid.Rows.Clear();
            if (_report == null) return;

            for (int i = 0; i < _report.Issues.Count; i++)
            {
                Issue issue = _report.Issues[i];
                // Category maps Format and Structure by name and everything else to "表述". The
                // clause cell shows ClauseId, or "P" plus the paragraph number (e.g. "P12"), or a
                // dash when both are missing.
                int row = _grid.Rows.Add(
                    (i + 1).ToString(),
                    issue.StatusLabel,
                    issue.SeverityLabel,
                    issue.Category == RuleCategory.Format ? "格式" :
                        (issue.Category == RuleCategory.Structure ? "结构" : "表述"),
                    string.IsNullOrEmpty(issue.ClauseId)
                        ? (issue.ParagraphNumber > 0 ? ("P" + issue.ParagraphNumber) : "—")
                        : issue.ClauseId,
                    issue.Message,
                    issue.Suggest,
                    issue.DecisionLabel,
                    issue.Standard);
                DataGridViewRow dgRow = _grid.Rows[row];
                // The Tag is how every later action finds the issue behind a row.
                dgRow.Tag = issue;
                ApplyRowColor(dgRow, issue);
            }
        }

        private static void ApplyRowColor(DataGridViewRow row, Issue issue)
        {
            // Precedence: fixed beats answered, which beats severity. Any other severity, such as
            // Info, stays white.
            if (issue.Fixed)
                row.DefaultCellStyle.BackColor = Color.FromArgb(232, 245, 233);
            else if (!string.IsNullOrEmpty(issue.UserChoice))
                row.DefaultCellStyle.BackColor = Color.FromArgb(227, 242, 253);
            else if (issue.Severity == Severity.Warning)
                row.DefaultCellStyle.BackColor = Color.FromArgb(255, 248, 225);
            else if (issue.Severity == Severity.Error)
                row.DefaultCellStyle.BackColor = Color.FromArgb(253, 235, 236);
            else
                row.DefaultCellStyle.BackColor = Color.White;
        }

        private void UpdateSummary()
        {
            if (_report == null)
            {
                _summary.Text = "暂无体检结果。";
                return;
            }

            // The two counts exclude each other: a fixed issue that also has a UserChoice counts
            // only as fixed.
            int fixedCount = 0;
            int answered = 0;
            foreach (Issue issue in _report.Issues)
            {
                if (issue.Fixed) fixedCount++;
                else if (!string.IsNullOrEmpty(issue.UserChoice)) answered++;
            }
            _summary.Text = string.Format("{0}　·　共 {1} 项：严重 {2} / 警告 {3} / 提示 {4}　·　"
                          + "自动修复 {5}、待确认 {6}、仅报告 {7}　·　已修复 {8}、已确认 {9}",
                _report.FileName,
                _report.Issues.Count,
                _report.CountOf(Severity.Error),
                _report.CountOf(Severity.Warning),
                _report.CountOf(Severity.Info),
                _report.CountOf(Decision.AutoFix),
                _report.CountOf(Decision.AskUser),
                _report.CountOf(Decision.ReportOnly),
                fixedCount,
                answered);
        }

        /// <summary>刷新数据（只重填清单、顶部统计与详情框，不重建界面）</summary>
        private void RefreshData()
        {
            // Remembered by ordinal rather than by row object, because FillRows replaces every
            // row.
            int keepOrdinal = CurrentOrdinal();
            FillRows();
            UpdateSummary();
            // The ordinal is restored only if it is still within the new row count; 0 means
            // nothing was focused.
            if (keepOrdinal > 0 && keepOrdinal <= _grid.Rows.Count)
            {
                try
                {
                    _grid.ClearSelection();
                    // The current cell is set before Selected, so the focused row, which
                    // UpdateDetail reads, and the highlighted row are the same.
                    _grid.CurrentCell = _grid.Rows[keepOrdinal - 1].Cells[0];
                    _grid.Rows[keepOrdinal - 1].Selected = true;
                    _grid.FirstDisplayedScrollingRowIndex = keepOrdinal - 1;
                }
                catch (Exception ex)
                {
                    Diag.Log("IssueListForm：恢复选中行失败：" + ex.Message);
                }
            }
            UpdateDetail();
        }

        /// <summary>
        /// 当前聚焦行对应的那一条问题 —— 详情框基于它显示。
        /// </summary>
        private Issue CurrentIssue()
        {
            if (_grid.CurrentRow == null) return null;
            // Null when no row is focused or the row carries no Issue tag.
            return _grid.CurrentRow.Tag as Issue;
        }

        /// <summary>当前行的序号（1 起），无选中时返回 0</summary>
        private int CurrentOrdinal()
        {
            if (_grid.CurrentRow == null) return 0;
            int ordinal;
            // Reads the ordinal text from column 0. If that cannot be parsed, it falls back to the
            // row index + 1, which is the same value because rows are not sortable.
            if (int.TryParse(Convert.ToString(_grid.CurrentRow.Cells[0].Value), out ordinal))
                return ordinal;
            return _grid.CurrentRow.Index + 1;
        }

        /// <summary>
        /// 刷新推迟到窗口消息队列里（BeginInvoke）：DataGridView 的选择变更通知
        /// 经常在方向键/点击的处理过程中同步通知，这时再去读取当前行、写文本框
        /// 有可能撞上正在处理的那次选择。推迟一下，清单先把新选中状态收拾干净。
        /// </summary>
        private void RefreshDetailDeferred()
        {
            // Before the window handle exists BeginInvoke cannot be used, so the update runs at
            // once.
            if (!IsHandleCreated) { UpdateDetail(); return; }
            try { BeginInvoke(new Action(UpdateDetail)); }
            catch (Exception ex)
            {
                Diag.Log("IssueListForm：详情框延迟刷新失败，改为立即刷新：" + ex.Message);
                UpdateDetail();
            }
        }

        /// <summary>
        /// 详情框：只放当前聚焦行那条问题的完整说明，只读。
        /// 表格列宽有限，问题说明/建议往往一整句，挤在单元格里看不全，这里把它摊开来看。
        /// </summary>
        private void UpdateDetail()
        {
            Issue issue = CurrentIssue();
            if (issue == null)
            {
                _detailTitle.Text = "选中条目的详情";
                // Tells an empty report apart from a list where nothing is selected yet.
                _detailText.Text = _grid.Rows.Count == 0
                    ? "本次体检没有发现问题。"
                    : "在上面的清单里选一行，这里会显示该条问题的完整说明；双击该行可直接定位到原文段落。";
                return;
            }

            int ordinal = CurrentOrdinal();
            int total = _grid.Rows.Count;
            string category = issue.Category == RuleCategory.Format ? "格式" :
                              (issue.Category == RuleCategory.Structure ? "结构" : "表述");
            string place = issue.ParagraphNumber > 0 ? "第 " + issue.ParagraphNumber + " 段" : "全文";
            if (!string.IsNullOrEmpty(issue.ClauseId)) place += "（" + issue.ClauseId + "）";
            if (!string.IsNullOrEmpty(issue.RuleId)) place += "　·　" + issue.RuleId;

            _detailTitle.Text = string.Format("第 {0} / {1} 项　·　{2}　·　{3}　·　{4}　·　{5}",
                ordinal, total, issue.SeverityLabel, category, issue.DecisionLabel, place);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            AppendLine(sb, "问题", issue.Message);
            AppendLine(sb, "建议", issue.Suggest);
            if (!string.IsNullOrEmpty(issue.Excerpt))
                AppendLine(sb, "原文", OneLine(WordBridge.SanitizeStyleRefError(issue.Excerpt)));
            if (!IsGenericStandard(issue.Standard))
                AppendLine(sb, "依据", issue.Standard);
            if (issue.Options != null && issue.Options.Length > 0)
                AppendLine(sb, "可选处理", string.Join("；", issue.Options));
            if (!string.IsNullOrEmpty(issue.FixNote))
                AppendLine(sb, "处理记录", OneLine(issue.FixNote));

            // AppendLine ends each field with a newline, and TrimEnd removes the last one.
            _detailText.Text = sb.ToString().TrimEnd();
            // Resets the caret so the box shows the beginning of the text instead of keeping an
            // old scroll position.
            _detailText.SelectionStart = 0;
            _detailText.SelectionLength = 0;
        }

        /// <summary>依据如果只是「通用起草要求」这类兜底说明，详情里就不重复占一行了</summary>
        private static bool IsGenericStandard(string standard)
        {
            // An empty basis counts as generic too, so the "依据" line appears only when there is a
            // specific standard.
            return string.IsNullOrEmpty(standard) || standard.IndexOf("通用起草要求", StringComparison.Ordinal) >= 0;
        }

        private static void AppendLine(System.Text.StringBuilder builder, string label, string value)
        {
            // Empty values add nothing, so missing fields leave no bare label behind.
            if (string.IsNullOrEmpty(value)) return;
            builder.Append(label);
            builder.Append("：");
            builder.AppendLine(value.Trim());
        }

        private static string OneLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Carriage return, line feed and vertical tab (char 11) all become spaces.
            return text.Replace("\r", " ").Replace("\n", " ").Replace("\x0B", " ").Trim();
        }

        // ------------------------------------------------------------ 操作

        private void MoveSelection(int delta)
        {
            if (_grid.Rows.Count == 0) return;
            // A value of -1 means no row is focused.
            int current = _grid.CurrentRow == null ? -1 : _grid.CurrentRow.Index;
            // 没有选中时，“上一条”应给出最后一行，“下一条”给出第一行（直觉顺序）
            int target = current < 0
                ? (delta > 0 ? 0 : _grid.Rows.Count - 1)
                : Math.Max(0, Math.Min(_grid.Rows.Count - 1, current + delta));
            _grid.ClearSelection();
            _grid.CurrentCell = _grid.Rows[target].Cells[0];
            _grid.Rows[target].Selected = true;
            // Scrolling can fail when the grid has no room to show rows; that failure is only
            // logged, and the selection still changes.
            try { _grid.FirstDisplayedScrollingRowIndex = target; }
            catch (Exception ex) { Diag.Log("IssueListForm：滚动到第 " + (target + 1) + " 行失败：" + ex.Message); }
            UpdateDetail();
        }

        private List<Issue> SelectedIssues()
        {
            List<Issue> list = new List<Issue>();
            foreach (DataGridViewRow row in _grid.SelectedRows)
            {
                Issue issue = row.Tag as Issue;
                // Rows without an Issue tag are skipped, so the list may be shorter than the
                // selection.
                if (issue != null) list.Add(issue);
            }
            return list;
        }

        private void LocateSelected()
        {
            List<Issue> list = SelectedIssues();
            if (list.Count == 0)
            {
                MessageBox.Show(this, "请先选中一行。", "GBTHelper — 请先选中",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 用户现在指着的这份文档，能处理的问题也只能从它身上定位/修复。
            dynamic doc = TargetDocument();
            if (doc == null) return;

            // Only the first issue in the selected-rows collection is located, even when several
            // rows are selected.
            Issue first = list[0];
            // An issue with no paragraph number cannot be located; the box shows its message
            // instead.
            if (first.ParagraphNumber <= 0)
            {
                MessageBox.Show(this, first.Message, "GBTHelper — 无法定位到具体段落",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (WordBridge.SelectParagraph(doc, first.ParagraphNumber))
            {
                // Word is brought forward only when the paragraph was actually selected; a failed
                // activation is only logged.
                try { dynamic word = WordBridge.Application; word.Activate(); }
                catch (Exception ex) { Diag.Log("静默忽略 [IssueListForm.cs:384 激活失败不影响定位结果]：" + ex.Message); }
            }
        }

        // --- 处理：逐条动手 ------------------------------------------------

        /// <summary>
        /// 处理所有选中行：自动修复类直接改，待确认类逐条询问用户。
        /// </summary>
        private void HandleSelected()
        {
            if (GBTHelper.Core.AppState.Busy)
            {
                MessageBox.Show(this, "正在执行全文体检，请等它结束后再操作。",
                    "GBTHelper — 正在体检", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 体检被中止时，这份清单对应的是一份不完整的体检 —— 绝对不能拿它去动文档
            // （Busy 只挡体检、不挡执行；这一条在 UI 层补上）。
            if (_report != null && _report.Cancelled)
            {
                MessageBox.Show(this,
                    "本次体检已被中止，结果不完整。\r\n\r\n请重新执行「全文体检」，用完整的结果再处理问题。",
                    "GBTHelper — 结果不完整", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            List<Issue> selected = SelectedIssues();
            if (selected.Count == 0)
            {
                MessageBox.Show(this, "请先选中要处理的问题。",
                    "GBTHelper — 请先选中", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 用户现在指着的这份文档，能动手的问题也只能从它身上动；
            // “当前文档不是报告里那一份”就明确拒绝，不猜、不报已修复。
            dynamic doc = TargetDocument();
            if (doc == null) return;

            int fixedCount = 0;
            int answered = 0;
            List<string> unresolved = new List<string>();

            // 从后往前动手，避免前面的修复改变了后面段落的范围
            List<Issue> ordered = new List<Issue>(selected);
            // Sorting in descending paragraph order also puts whole-document issues (paragraph 0)
            // last.
            ordered.Sort(delegate(Issue a, Issue b) { return b.ParagraphNumber.CompareTo(a.ParagraphNumber); });

            foreach (Issue issue in ordered)
            {
                // Issues already fixed are skipped, so running the action twice does not apply a
                // fix twice.
                if (issue.Fixed) continue;
                if (issue.Decision == Decision.AutoFix)
                {
                    // FixEngine.Apply gets the current doc variable, which may already have been
                    // replaced by an earlier fix in this loop.
                    FixOutcome outcome = FixEngine.Apply(doc, issue, GBTHelper.Core.AppState.Rules);
                    // 修复引擎如果换了文档对象，跟着换过去
                    if (outcome.Document != null) doc = outcome.Document;
                    if (outcome.Applied)
                    {
                        issue.Fixed = true;
                        issue.FixNote = outcome.Note;
                        fixedCount++;
                    }
                    else
                    {
                        unresolved.Add(Describe(issue, outcome.Note));
                    }
                }
                else if (issue.Decision == Decision.AskUser)
                {
                    // A null choice means the user dismissed the question; the issue is then left
                    // untouched and not counted.
                    string choice = AskUserForm.Ask(this, issue);
                    if (choice != null)
                    {
                        FixOutcome outcome = AskUserHandler.Apply(doc, issue, choice, GBTHelper.Core.AppState.Rules);
                        if (outcome != null && outcome.Applied)
                        {
                            // UserChoice is set only on success or when the handler returns null,
                            // so a failed attempt leaves the issue unanswered.
                            issue.UserChoice = choice;
                            issue.Fixed = true;
                            issue.FixNote = outcome.Note;
                            fixedCount++;
                        }
                        else if (outcome == null)
                        {
                            // 本窗口展示的就是规范建议；只记下处理意向，由用户自行改，不改写文档。
                            issue.UserChoice = choice;
                            answered++;
                        }
                        else
                        {
                            unresolved.Add(Describe(issue, outcome.Note));
                        }
                    }
                }
            }

            // 修复落定后的收尾处理；修复引擎可能替换了原始 Document 对象，所以用 doc。
            doc = FixEngine.NormalizeCoverAfterFixes(doc);

            // Refreshes the grid before the result box, so the updated colours and statuses are
            // visible behind it.
            RefreshData();

            string message = string.Format("已自动修改 {0} 处，已记录处理意向 {1} 处。\r\n\r\n" +
                                           "自动修改可用 Ctrl+Z 撤销（每处修复各自成一条撤销记录）。",
                                           fixedCount, answered) +
                             (fixedCount > 0 ? MarkTail() : string.Empty);
            if (unresolved.Count > 0)
            {
                message += "\r\n\r\n未能处理 " + unresolved.Count + " 处：\r\n" +
                           string.Join("\r\n", unresolved.GetRange(0, Math.Min(10, unresolved.Count)).ToArray());
            }
            MessageBox.Show(this, message, "GBTHelper — 处理完成",
                MessageBoxButtons.OK, unresolved.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// 清除改动标记：把插件染过色的文字还原成自动颜色，让用户定稿前逐处复核。
        /// 只认「标记色」这一种颜色；用户自己用别的颜色写的字不会被动到，但同色的是按色清除，
        /// 所以先确认一次，免得把用户自己用同色标过的重点一并清掉。
        /// </summary>
        private void ClearMarks()
        {
            // Unlike the fix actions, this does not check for a cancelled report, so marks can be
            // cleared even from a cancelled run.
            if (GBTHelper.Core.AppState.Busy)
            {
                MessageBox.Show(this, "正在执行全文体检，请等它结束后再操作。",
                    "GBTHelper — 正在体检", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 用户现在指着的这份文档，只清它身上的标记
            dynamic doc = TargetDocument();
            if (doc == null) return;

            // When marking is off the user is still asked whether to clear; when it is on, the
            // prompt warns about same-coloured user text. Either way a non-OK answer stops here.
            if (!MarkOptions.Enabled)
            {
                if (MessageBox.Show(this,
                        "改动标记功能当前是关闭的（设置 → 改动标记）。\r\n\r\n" +
                        "仍然要清除文档里已有的标记色文字吗？",
                        "GBTHelper — 清除改动标记",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    return;
                }
            }
            else
            {
                DialogResult confirm = MessageBox.Show(this,
                    "将把文档中所有「" + MarkOptions.CurrentColorName + "」色的文字恢复为自动颜色。\r\n\r\n" +
                    "如果你自己用同一种颜色设置过文字，那些文字也会被一并还原。\r\n" +
                    "此操作可用 Ctrl+Z 撤销。是否继续？",
                    "GBTHelper — 清除改动标记",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (confirm != DialogResult.OK) return;
            }

            string reason;
            // Clears by MarkOptions.WordColor; reason carries the failure text, and "未知原因" is used
            // when it is null.
            if (!WordBridge.ClearChangeMarks(doc, MarkOptions.WordColor, out reason))
            {
                MessageBox.Show(this, "清除失败：" + (reason ?? "未知原因"),
                    "GBTHelper — 清除改动标记", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            MessageBox.Show(this, "已清除文档中的改动标记（「" + MarkOptions.CurrentColorName + "」色文字已恢复为自动颜色）。",
                "GBTHelper — 清除改动标记", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static string MarkTail()
        {
            // Describes whether changed places were coloured, so the user knows whether there is
            // anything to clear.
            if (!MarkOptions.Enabled)
                return "\r\n\r\n（「改动标记」已在设置中关闭，本次未给改动处上色。）";
            return "\r\n\r\n被改动的地方已用「" + MarkOptions.CurrentColorName + "」色标出，方便你逐处复核；\r\n" +
                   "定稿前点「清除改动标记」即可恢复原色。";
        }

        private static string Describe(Issue issue, string note)
        {
            // E.g. paragraph 7 with a null note gives "第 7 段：未知原因".
            return (issue.ParagraphNumber > 0 ? ("第 " + issue.ParagraphNumber + " 段") : "全文") +
                   "：" + (note ?? "未知原因");
        }

        private void FixAllAutoFixable()
        {
            if (GBTHelper.Core.AppState.Busy)
            {
                MessageBox.Show(this, "正在执行全文体检，请等它结束后再操作。",
                    "GBTHelper — 正在体检", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 体检被中止时整份结果都是不完整的，不允许用它去自动修复。
            if (_report != null && _report.Cancelled)
            {
                MessageBox.Show(this,
                    "本次体检已被中止，结果不完整。\r\n\r\n请重新执行「全文体检」，用完整的结果再自动修复。",
                    "GBTHelper — 结果不完整", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 用户现在指着的这份文档，只改它身上的问题
            dynamic doc = TargetDocument();
            // Past this check _report is non-null, because TargetDocument returns null when it is
            // missing.
            if (doc == null) return;

            List<Issue> auto = new List<Issue>();
            foreach (Issue issue in _report.Issues)
            {
                // Takes every unfixed AutoFix issue in the report, not just the selected rows.
                if (!issue.Fixed && issue.Decision == Decision.AutoFix)
                    auto.Add(issue);
            }
            auto.Sort(delegate(Issue a, Issue b) { return b.ParagraphNumber.CompareTo(a.ParagraphNumber); });

            if (auto.Count == 0)
            {
                MessageBox.Show(this, "没有可自动修复的问题 —— 剩下的都要你自己判断。",
                    "GBTHelper — 自动修复", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A single confirmation for the whole batch; AskUser issues are never included here.
            if (MessageBox.Show(this,
                    "即将自动修复 " + auto.Count + " 处问题。\r\n\r\n" +
                    "大部分是措辞与标点的规范化；其中“补入缺失要素”“安装样式体系”“清理封面页眉页脚”会结构性改动文档（可用 Ctrl+Z 撤销，建议先保存备份）。是否继续？",
                    "GBTHelper — 全部自动修复", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            int done = 0;
            List<string> failed = new List<string>();

            // 整组修复包在输入锁与批量写入范围里进行。
            using (GBTHelper.Core.WindowInputLock.Begin(WordBridge.Application))
            {
                using (WordBridge.BatchWriteScope(doc))
                {
                    foreach (Issue issue in auto)
                    {
                        FixOutcome outcome = FixEngine.Apply(doc, issue, GBTHelper.Core.AppState.Rules);
                        // 修复引擎如果换了文档对象，跟着换过去
                        if (outcome.Document != null) doc = outcome.Document;
                        if (outcome.Applied) { issue.Fixed = true; issue.FixNote = outcome.Note; done++; }
                        else failed.Add("第 " + (issue.ParagraphNumber > 0 ? issue.ParagraphNumber.ToString() : "?") + " 段：" + outcome.Note);
                    }
                }

                // 修复落定后的收尾处理，与“处理选中”对称。
                doc = FixEngine.NormalizeCoverAfterFixes(doc);
            }

            RefreshData();

            // The full text, capped at 10 failure lines, is kept for the toast's detail button and
            // for the fallback dialog.
            string message = "已自动修复 " + done + " 处。" + (done > 0 ? MarkTail() : string.Empty);
            if (failed.Count > 0)
            {
                message += "\r\n\r\n未处理 " + failed.Count + " 处：\r\n" +
                           string.Join("\r\n", failed.GetRange(0, Math.Min(10, failed.Count)).ToArray());
            }

            // A shorter text with counts only, sized for the toast.
            string summary = "已自动修复 " + done + " 处。" + (failed.Count > 0 ? "另有 " + failed.Count + " 处未处理。" : string.Empty);

            // 用轻提示告知结果，只给「看详情」一个操作位。
            ToastForm toast = null;
            try
            {
                // The toast is tied to the host window and stays 10000 ms; its single action opens
                // the full message.
                toast = GBTHelper.Ui.Toast.Show(WordBridge.HostWindowHandle(),
                    failed.Count > 0 ? ToastKind.SuccessWithWarn : ToastKind.Success,
                    "自动修复完成", summary, 10000,
                    new ToastAction("看详情", delegate
                    {
                        MessageBox.Show(this, message, "GBTHelper — 自动修复完成",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
            }
            catch (Exception ex)
            {
                Diag.Log("UI：自动修复完成的轻提示失败，改用对话框：" + ex.Message);
            }

            // 轻提示被设置关掉 / 没挂上时，仍用对话框兜底（保持原来的可见性）
            if (toast == null)
            {
                MessageBox.Show(this, message, "GBTHelper — 自动修复完成",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void ExportReport()
        {
            // Nothing is exported for a missing report or an empty issue list; the warning text
            // differs between the two cases.
            if (_report == null || _report.Issues.Count == 0)
            {
                MessageBox.Show(this, _report == null
                        ? "没有可导出的体检结果，请先执行「全文体检」。"
                        : "本次体检未发现问题，无需导出修改意见表。",
                    "GBTHelper — 导出意见表", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 默认文件名 = 与本次体检文档关联的规范名
            string suggest = GBTHelper.Core.ExportNaming.Build(_report.FileName, "修改意见表", ".docx");

            string title, creator, department, dir;
            // A false result means the user cancelled the dialog; the out values are used only on
            // success.
            if (!GBTHelper.Ui.ReportExportDialog.Prompt(this, suggest,
                    _report.StandardName, _report.StandardNumber,
                    out title, out creator, out department, out dir))
            {
                return;
            }

            string docxPath, textPath;
            string result = ReportExporter.ExportTo(_report, dir, title, creator, department,
                out docxPath, out textPath);
            // A null result means nothing was exported; the text shown in the warning box comes
            // back through docxPath.
            if (result == null)
            {
                MessageBox.Show(this, docxPath, "GBTHelper — 导出意见表",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 直接在 Word 里打开它
            TryOpenReport(result);

            string message = "修改意见表已导出：\r\n" + result;
            // The plain-text path is mentioned only when the exporter returned one.
            if (!string.IsNullOrEmpty(textPath))
                message += "\r\n\r\n纯文本版：\r\n" + textPath;
            MessageBox.Show(this, message, "GBTHelper — 导出意见表",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>把生成的意见表直接打开。</summary>
        private void TryOpenReport(string path)
        {
            try
            {
                dynamic wordApp = WordBridge.Application;
                // When no Word application is available, nothing is opened and nothing is
                // reported.
                if (wordApp != null)
                {
                    wordApp.Documents.Open(path);
                }
            }
            catch (Exception ex)
            {
                Diag.Log("IssueListForm：打开意见表失败：" + ex.Message);
            }
        }
    }
}
