// Stand-in for Word's window: the add-in's ribbon tab as buttons and menus, the active document's
// paragraphs (style and text), Open / Save / Print. Clicking a paragraph puts the selection there.
// Not Word itself.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace WordStandIn
{
    public sealed class MainForm : Form
    {
        private readonly AddInHost _host;
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel();
        private readonly ListView _paragraphs = new ListView();
        private readonly Label _status = new Label();
        private bool _filling;

        public MainForm(AddInHost host)
        {
            _host = host;
            Text = "Word（替身） — 标准助手";
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Microsoft YaHei UI", 9F);

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("文件");
            file.DropDownItems.Add("新建", null, (s, e) => { _host.Application.Documents.Add(); RefreshView(); });
            file.DropDownItems.Add("打开…", null, (s, e) => OpenFile());
            file.DropDownItems.Add("保存", null, (s, e) => Save(false));
            file.DropDownItems.Add("另存为…", null, (s, e) => Save(true));
            file.DropDownItems.Add("打印", null, (s, e) => Print());
            // Closes without saving, since 0 is wdDoNotSaveChanges, unlike Word's Close command,
            // which asks what to do with unsaved changes.
            file.DropDownItems.Add("关闭文档", null, (s, e) => { if (_host.Application.Documents.Count > 0) _host.Application.ActiveDocument.Close(0); RefreshView(); });
            menu.Items.Add(file);
            var tabLabel = new ToolStripMenuItem(_host.TabLabel) { Enabled = false };
            menu.Items.Add(tabLabel);

            _ribbon.Dock = DockStyle.Top;
            _ribbon.WrapContents = true;
            _ribbon.Padding = new Padding(4);
            _ribbon.BackColor = Color.FromArgb(243, 245, 248);
            BuildRibbon();

            _paragraphs.Dock = DockStyle.Fill;
            _paragraphs.View = View.Details;
            _paragraphs.FullRowSelect = true;
            _paragraphs.HideSelection = false;
            _paragraphs.Columns.Add("#", 50);
            _paragraphs.Columns.Add("样式", 220);
            _paragraphs.Columns.Add("文字", 850);
            _paragraphs.SelectedIndexChanged += (s, e) => SelectParagraph();

            _status.Dock = DockStyle.Bottom;
            _status.Height = 24;
            _status.Padding = new Padding(6, 4, 0, 0);

            Controls.Add(_paragraphs);
            Controls.Add(_status);
            Controls.Add(_ribbon);
            Controls.Add(menu);
            MainMenuStrip = menu;

            _host.Application.DocumentsChanged += (s, e) => { if (IsHandleCreated) BeginInvoke(new Action(RefreshView)); };
            _host.Invalidated += (s, e) => RefreshView();
            HandleCreated += (s, e) => _host.Application.HostHwnd = Handle.ToInt32();
            FormClosed += (s, e) => _host.Shutdown();
        }

        private void BuildRibbon()
        {
            // Sizes are set from the buttons' preferred sizes (nested auto-sizing is unreliable on Mono).
            foreach (RibbonGroup g in _host.Groups)
            {
                var box = new GroupBox { Text = g.Label };
                int x = 6, height = 0;
                foreach (RibbonControl c in g.Controls)
                {
                    Control b = MakeControl(c);
                    b.Size = b.PreferredSize;
                    b.Location = new Point(x, 20);
                    x += b.Width + 4;
                    height = Math.Max(height, b.Height);
                    box.Controls.Add(b);
                }
                box.Size = new Size(x + 2, height + 28);
                _ribbon.Controls.Add(box);
            }
            Resize += (s, e) => FitRibbon();
            FitRibbon();
        }

        private void FitRibbon()
        {
            _ribbon.Height = _ribbon.GetPreferredSize(new Size(Math.Max(200, ClientSize.Width), 0)).Height;
        }

        private Control MakeControl(RibbonControl c)
        {
            var button = new Button
            {
                Text = c.Label + (c.Kind == "menu" ? " ▾" : string.Empty),
                Name = c.Id,
                AutoSize = true,
                TextImageRelation = TextImageRelation.ImageAboveText,
                Image = Safe(() => _host.ImageOf(c)),
                Margin = new Padding(2),
            };
            if (c.Kind == "menu")
            {
                var drop = new ContextMenuStrip();
                foreach (RibbonControl item in c.Items)
                {
                    RibbonControl it = item;
                    drop.Items.Add(it.Label, Safe(() => _host.ImageOf(it)), (s, e) => Click(it));
                }
                button.Click += (s, e) => drop.Show(button, new Point(0, button.Height));
            }
            else button.Click += (s, e) => Click(c);
            return button;
        }

        private static Image Safe(Func<Image> f)
        {
            try { return f(); } catch (Exception) { return null; }
        }

        private void Click(RibbonControl c)
        {
            try { _host.Click(c); }
            catch (Exception ex) { MessageBox.Show(this, ex.ToString(), "加载项回调出错"); }
            RefreshView();
        }

        public void RefreshView()
        {
            Word.Application app = _host.Application;
            _filling = true;
            _paragraphs.BeginUpdate();
            _paragraphs.Items.Clear();
            if (app.Documents.Count > 0)
            {
                Word.Document doc = app.ActiveDocument;
                Text = doc.Name + " - Word（替身） — 标准助手";
                int n = 0;
                foreach (Word.Paragraph p in doc.Paragraphs)
                {
                    n++;
                    string style = ((Word.Style)p.Style).NameLocal;
                    string text = p.Range.Text.Replace("\r\a", "¤").Replace("\r", "¶").Replace("\f", "↡").Replace("\t", "→");
                    string list = p.Range.ListFormat.ListString;
                    _paragraphs.Items.Add(new ListViewItem(new[] { n.ToString(), style, (list.Length > 0 ? list + " " : string.Empty) + text }));
                }
                _status.Text = doc.FullName + "　｜　" + doc.Paragraphs.Count + " 段，" + doc.Sections.Count + " 节，"
                    + doc.ComputeStatistics(2) + " 页　｜　" + app.StatusBar;
            }
            else
            {
                Text = "Word（替身） — 标准助手";
                _status.Text = "没有打开的文档";
            }
            _paragraphs.EndUpdate();
            _filling = false;
        }

        private void SelectParagraph()
        {
            if (_filling || _paragraphs.SelectedIndices.Count == 0 || _host.Application.Documents.Count == 0) return;
            Word.Document doc = _host.Application.ActiveDocument;
            int i = _paragraphs.SelectedIndices[0] + 1;
            // Selects the whole paragraph, whereas a click in Word's page places an insertion
            // point.
            if (i <= doc.Paragraphs.Count) doc.Paragraphs[i].Range.Select();
        }

        private void OpenFile()
        {
            using (var dlg = new OpenFileDialog { Filter = "Word 文档|*.docx;*.dotx|所有文件|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _host.Application.Documents.Open(dlg.FileName);
                RefreshView();
            }
        }

        private void Save(bool askName)
        {
            if (_host.Application.Documents.Count == 0) return;
            Word.Document doc = _host.Application.ActiveDocument;
            try
            {
                if (askName || string.IsNullOrEmpty(doc.Path))
                {
                    using (var dlg = new SaveFileDialog { Filter = "Word 文档|*.docx", FileName = Path.ChangeExtension(doc.Name, ".docx") })
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK) return;
                        doc.SaveAs2(dlg.FileName);
                    }
                }
                else doc.Save();
            }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "保存"); }
            RefreshView();
        }

        private void Print()
        {
            if (_host.Application.Documents.Count == 0) return;
            // Prints at once through PrintOut with no print dialog, unlike Word's Print command,
            // which first shows the print settings.
            _host.Application.ActiveDocument.PrintOut();
            RefreshView();
        }
    }
}
