/*
 * Builds a modal single-choice dialog with a prompt label, one radio button per item and OK/Cancel
 * buttons, and returns the checked item's text or null. Choose creates, shows and disposes the
 * form. Ask turns an Issue into a prompt and an option list and hands both to Choose. OnLoad sizes
 * the window to its content after layout, so callers never give a height.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 让用户在几个选项里挑一个：Choose 用于一般选择（模板类别、要删的附录），
    /// Ask 用于体检里「待确认」的问题。取消返回 null。
    /// </summary>
    internal sealed class AskUserForm : Form
    {
        private readonly RadioButton[] _options;
        private readonly Label _prompt;

        private AskUserForm(string title, string prompt, string[] items, Color[] colors, float fontSize, string okText, string cancelText)
        {
            Text = "GBTHelper — " + title;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = new Font("Microsoft YaHei UI", 9F);
            Padding = new Padding(14);
            Width = 520;

            _prompt = new Label
            {
                Text = prompt ?? string.Empty,
                Dock = DockStyle.Top,
                Padding = new Padding(0, 0, 0, 10),
                ForeColor = Color.FromArgb(40, 48, 62),
            };
            var list = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
            };
            // A fontSize of zero or below keeps the form font; a positive value makes a new font
            // of that size in the same family, used only for the options.
            Font optionFont = fontSize > 0 ? new Font(Font.FontFamily, fontSize) : Font;
            _options = new RadioButton[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                var option = new RadioButton
                {
                    Text = items[i],
                    AutoSize = true,
                    Font = optionFont,
                    Margin = new Padding(4, 3, 4, 3),
                    Checked = i == 0,
                };
                // colors may be shorter than items; options past its end keep the default text
                // colour.
                if (colors != null && i < colors.Length) option.ForeColor = colors[i];
                // The first click of a double-click has already checked this option, so closing as
                // OK makes Selected return it.
                option.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
                _options[i] = option;
                list.Controls.Add(option);
            }
            var ok = UiFactory.MakeButton(string.IsNullOrEmpty(okText) ? "按此处理" : okText, null, primary: true);
            ok.DialogResult = DialogResult.OK;
            var cancel = UiFactory.MakeButton(string.IsNullOrEmpty(cancelText) ? "取消" : cancelText, null);
            cancel.DialogResult = DialogResult.Cancel;
            // BuildButtonBar puts its first button rightmost, so passing cancel first places
            // Cancel on the right and OK to its left.
            FlowLayoutPanel bar = UiFactory.BuildButtonBar(cancel, ok);
            bar.Dock = DockStyle.Top;
            AcceptButton = ok;
            CancelButton = cancel;

            // Top-docked controls added later end up higher, so this order stacks the prompt at
            // the top, the options below it and the buttons at the bottom.
            Controls.Add(bar);
            Controls.Add(list);
            Controls.Add(_prompt);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // 按内容定高：提示全文、每个选项与按钮栏都完整露出；焦点落在选中的选项上，回车即确定。
            using (Graphics g = _prompt.CreateGraphics())
                _prompt.Height = (int)Math.Ceiling(g.MeasureString(_prompt.Text, _prompt.Font, _prompt.ClientSize.Width).Height) + _prompt.Padding.Vertical;
            // The sum only matches the real layout because every child is docked Top and they
            // stack without overlap; the form's own padding (14 + 14) is added once.
            int height = Padding.Vertical;
            foreach (Control c in Controls) height += c.Height;
            ClientSize = new Size(ClientSize.Width, height);
            foreach (RadioButton option in _options)
                if (option.Checked) ActiveControl = option;
        }

        private string Selected
        {
            get
            {
                // The text is returned rather than an index, so two identical items cannot be told
                // apart by the caller.
                foreach (RadioButton option in _options)
                    if (option.Checked) return option.Text;
                return null;
            }
        }

        public static string Choose(IWin32Window owner, string title, string prompt, string[] items,
            Color[] colors = null, float fontSize = 0f, string okText = null, string cancelText = null)
        {
            // With no items, nothing is shown and the result is the same as a cancel.
            if (items == null || items.Length == 0) return null;
            using (var form = new AskUserForm(title, prompt, items, colors, fontSize, okText, cancelText))
            {
                DialogResult result = owner == null ? form.ShowDialog() : form.ShowDialog(owner);
                // Any result other than OK, whether the Cancel button, Escape or closing the
                // window, yields null.
                string picked = result == DialogResult.OK ? form.Selected : null;
                Diag.Log("AskUserForm：「" + title + "」→ " + (picked ?? "<取消>"));
                return picked;
            }
        }

        /// <summary>一条「待确认」问题：显示规则、原文与建议，在问题自带的处理选项里挑一个。</summary>
        public static string Ask(IWin32Window owner, Issue issue)
        {
            if (issue == null) return null;
            var prompt = new StringBuilder();
            prompt.AppendLine(issue.Title + (string.IsNullOrEmpty(issue.Standard) ? string.Empty : "（" + issue.Standard + "）"));
            prompt.AppendLine();
            prompt.AppendLine(issue.Message);
            if (!string.IsNullOrEmpty(issue.Excerpt)) prompt.AppendLine().AppendLine("原文：" + issue.Excerpt);
            if (!string.IsNullOrEmpty(issue.Suggest)) prompt.AppendLine().AppendLine("建议：" + issue.Suggest);
            // An issue without options still gets the single choice 保留不改, because Choose would
            // return null for an empty list.
            string[] options = issue.Options != null && issue.Options.Length > 0 ? issue.Options : new[] { "保留不改" };
            // TrimEnd drops the newline left by the last AppendLine, so OnLoad does not measure a
            // blank last line.
            return Choose(owner, "待确认：" + issue.Title, prompt.ToString().TrimEnd(), options);
        }
    }
}
