/*
 * Builds the About dialog: a left column of product, version and legal text beside a contact QR
 * image, a button bar, and a collapsible update area below. The constructor assembles the three
 * root rows and keeps the controls in fields. OnLoad sizes the window to the content, then applies
 * any update queued by ShowWithUpdate. Update checks and downloads run on Task.Run workers and
 * hand their results back through UiThread.Post, while _updateBusy stops overlapping runs.
 * _updateInfo and _downloadedPath carry state between steps: a found version allows a download,
 * and once an installer path is known the same button launches it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Update;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 关于 GBTHelper 对话框。左侧为软件信息与声明，右侧一枚二维码
    /// （内嵌资源 qr-contact.png，见 LoadEmbeddedPng；缺失时显示占位图）。
    /// </summary>
    internal sealed class AboutForm : Form
    {
        // 窗口尺寸：横向固定；纵向按文字自动撑开（不出滚动条），超出屏幕工作区才
        // 出滚动条。
        private const int ContentWidth = 880;     // 两列信息 + 间距 + 二维码列
        /// <summary>
        /// Added to the window height in FitContentHeight, and also used as the root panel's top
        /// padding, so the two stay in step.
        /// </summary>
        private const int RootPadTop = 18;
        /// <summary>
        /// Fixed height of the root's second row; FitContentHeight counts it in every height
        /// calculation.
        /// </summary>
        private const int ActionsRowHeight = 52;  // 按钮栏
        private const int BottomGap = 10;
        /// <summary>
        /// Subtracted from the screen working-area height to give the tallest client height
        /// FitContentHeight will allow.
        /// </summary>
        private const int ScreenMargin = 48;      // 屏幕留白，防止窗口大到溢出
        // 获取更新区域展开后的高度。
        private const int UpdatePanelHeight = 224;
        /// <summary>
        /// Its first child is the two-column QR row, and FitContentHeight reads that child's height
        /// first. It switches to AutoScroll only when the window has to be capped.
        /// </summary>
        private Panel _content;          // 滚动容器：软件信息
        /// <summary>
        /// The left information column. FitContentHeight falls back to its height, or to its
        /// preferred size, when the QR row has not been laid out yet.
        /// </summary>
        private FlowLayoutPanel _stack;  // 内容垂直堆叠
        /// <summary>
        /// Kept so the expand and collapse code can change the height of row 2, the update area.
        /// </summary>
        private TableLayoutPanel _root;  // 根布局：内容区 + 动作栏 + 更新区
        /// <summary>
        /// Its third row holds the footer buttons; ShowUpdateActions sets that row to 40 or 0
        /// depending on whether any button is shown.
        /// </summary>
        private TableLayoutPanel _updateBox;  // 更新区域内的布局：状态、日志、操作按钮
        private Panel _updateHost;            // 手动检测更新的内嵌区域
        private Label _updateStatus;
        private TextBox _updateLog;
        private ProgressBar _updateBar;
        private Button _updateGo;
        private Button _updateSkip;
        private Button _updateOpen;
        /// <summary>
        /// The version offered for download, skip or install; it is set when a newer version is
        /// found and cleared at the start of each check.
        /// </summary>
        private UpdateInfo _updateInfo;
        /// <summary>
        /// A shared guard for both the check and the download. It is set on the UI thread before
        /// work starts and cleared inside the posted callback, so a second click during a run is
        /// ignored.
        /// </summary>
        private bool _updateBusy;
        /// <summary>
        /// When non-null, the Go button launches this installer instead of downloading again. A
        /// cached installer or a finished download sets it, and each new check clears it.
        /// </summary>
        private string _downloadedPath;
        /// <summary>
        /// Mirrors the height of row 2 so FitContentHeight can add it; it is either 0 or
        /// UpdatePanelHeight.
        /// </summary>
        private int _updateRowHeight;   // 获取更新区域当前高度；0 表示收起
        // 从外部「立即更新」打开时，窗口可能正被复用并已处于加载态。
        // 复用窗口不会重新执行 OnLoad，因此先排队、再由下一次 Show 或 OnLoad 生效，
        // 避免「点立即更新却像只打开了关于窗口」的假死感。
        private UpdateInfo _queuedUpdate;

        /// <summary>
        /// Builds the whole layout up front; the final height is set later in OnLoad, once real
        /// control sizes exist.
        /// </summary>
        public AboutForm()
        {
            Text = "关于 GBTHelper";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The width is 880 for the content plus 40 for the root's 20-pixel left and right
            // padding; FitContentHeight keeps the same width and changes only the height.
            ClientSize = new Size(ContentWidth + 40, 700);  // 初始；OnLoad 里按高度定稿
            Font = new Font("Microsoft YaHei UI", 9f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;

            // Three rows: the content, which takes the remaining height; the fixed action bar; and
            // the update area, which starts at zero height.
            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = new Padding(20, RootPadTop, 20, 0),
            };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            // As a percent row, the content area absorbs whatever height the window has left after
            // the two absolute rows.
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f)); // 内容区吃掉窗口自然高度
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, ActionsRowHeight));
            // 获取更新区域默认折叠；检测更新时再展开。
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
            // The build order matters. Each builder fills the fields used later, such as _content,
            // _stack, _updateHost and _updateBox, so these must run before OnLoad or any update
            // method.
            root.Controls.Add(this.BuildContent(), 0, 0);
            root.Controls.Add(this.BuildActions(), 0, 1);
            root.Controls.Add(this.BuildUpdatePanel(), 0, 2);
            _root = root;
            Controls.Add(root);
        }

        /// <summary>
        /// Refits the height first, because layout has run by now and the control heights are real.
        /// It then flushes any queued update, whose expansion refits the height again with the
        /// 224-pixel update row included.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.FitContentHeight();
            this.FlushQueuedUpdate();
        }

        /// <summary>
        /// Consumes the update that ShowWithUpdate stored on a newly created form. With nothing
        /// queued, it does nothing.
        /// </summary>
        private void FlushQueuedUpdate()
        {
            if (_queuedUpdate == null)
            {
                return;
            }

            // The field is cleared before the panel is shown, so a later call cannot apply the
            // same update twice.
            UpdateInfo queued = _queuedUpdate;
            _queuedUpdate = null;
            ExpandUpdatePanel();
            ShowQueuedUpdate(queued);
        }

        /// <summary>有待机更新时：刷新状态文案、开一次更新日志、亮出立即更新按钮。</summary>
        private void ShowQueuedUpdate(UpdateInfo info)
        {
            // A null info leaves the panel expanded but unchanged.
            if (info == null)
            {
                return;
            }

            // Fills the panel the same way ApplyCheckResult does for a newer version, but it skips
            // the size line and does not call MarkChecked. The skip button is offered only when
            // the update is not forced.
            _updateInfo = info;
            ClearUpdateLog();
            _updateStatus.Text = "发现新版本 " + info.Version;
            _updateStatus.ForeColor = System.Drawing.Color.FromArgb(24, 90, 190);
            AppendUpdateLog(string.Format("当前 {0}  →  新版本 {1}",
                UpdateService.CurrentVersion, info.Version), withStamp: true);
            if (info.Notes.Count > 0)
            {
                AppendUpdateLog("更新内容：", withStamp: true);
                foreach (string note in info.Notes)
                {
                    AppendUpdateLog("  · " + note, withStamp: false);
                }
            }
            _updateGo.Text = "立即更新";
            this.ShowUpdateActions(showGo: true, showSkip: !info.Force);
            // If a verified installer for this version is already cached, this turns the Go button
            // into "run installer" and hides the skip button.
            this.UseCachedInstaller(info);
        }

        /// <summary>按真实内容高度定窗口高度；装得下则不出滚动条。</summary>
        private void FitContentHeight()
        {
            // Content height is tried in order: the QR row's height, then the stack's laid-out
            // height, then the stack's preferred height at the fixed content width. Each fallback
            // applies only when the previous value is zero or less.
            int contentHeight = _content.Controls.Count > 0
                ? _content.Controls[0].Height
                : 0;
            if (contentHeight <= 0)
            {
                contentHeight = _stack.Height;
            }
            if (contentHeight <= 0)
            {
                contentHeight = _stack.GetPreferredSize(new Size(ContentWidth, 0)).Height;
            }

            // Example: content 560 with the panel collapsed gives 18 + 560 + 52 + 10 + 0 = 640.
            // Expanded, it gives 640 + 224 = 864.
            int wanted = RootPadTop + contentHeight + ActionsRowHeight + BottomGap + _updateRowHeight;
            // The cap comes from the screen that holds the window, so a tall dialog on a small
            // monitor is still limited to that monitor.
            Screen screen = Screen.FromHandle(Handle);
            int ceiling = screen.WorkingArea.Height - ScreenMargin;
            Diag.Log(string.Format(
                "AboutForm：内容高 {0}px，可用 {1}px（工作区 {2}），需滚动={3}",
                wanted, ceiling, screen.WorkingArea.Height, wanted > ceiling));
            // Example: a working area of 840 gives a ceiling of 792. A wanted height of 864
            // exceeds it, so the content panel scrolls and the client height becomes 792. With a
            // working area of 1040 (ceiling 992), 864 fits and scrolling stays off.
            if (wanted > ceiling)
            {
                _content.AutoScroll = true; // 极少数情况才滚
                wanted = ceiling;
            }
            else
            {
                _content.AutoScroll = false;
            }
            // Only the height changes here; the width stays at content plus padding.
            ClientSize = new Size(ContentWidth + 40, wanted);
        }

        // ---------------- 内容区 ----------------
        private Control BuildContent()
        {
            // 滚动容器：内容超高时在这里滚动。
            _content = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = false,
                Padding = Padding.Empty,
                BackColor = System.Drawing.Color.White,
            };

            // 垂直堆叠的信息列；放进两列表格的左列，右列放二维码。
            var stack = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Top,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            // Kept so FitContentHeight can measure this column when the outer row has no height
            // yet.
            _stack = stack;

            stack.Controls.Add(new Label
            {
                Text = "GBTHelper",
                Font = new Font("Microsoft YaHei UI", 20f, FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(31, 78, 121),
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 2),
            });
            stack.Controls.Add(new Label
            {
                Text = "GB/T 1.1 标准编写助手",
                Font = new Font("Microsoft YaHei UI", 10f, FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(90, 96, 108),
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 10),
            });

            // This placeholder text is shown whenever reading the assembly version throws,
            // including when the version is null.
            string version = "未知";
            try
            {
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [AboutForm.cs:158 版本号仅展示]：" + ex.Message);
            }
            // Combines the assembly version with the host name reported by WordBridge.
            stack.Controls.Add(new Label
            {
                Text = "版本 " + version + "（P5-完整功能）　宿主：" + WordBridge.HostName,
                Font = new Font("Microsoft YaHei UI", 9f),
                ForeColor = System.Drawing.Color.DimGray,
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 6),
            });
            stack.Controls.Add(new Label
            {
                Text = "免费软件 —— 作者利用业余时间开发，不向用户收取任何费用",
                Font = new Font("Microsoft YaHei UI", 9.5f, FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(20, 128, 84),
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 12),
            });
            // MaximumSize caps the width at 880 - 164 = 716, which is the left column once the
            // fixed QR column is removed; this makes the AutoSize label wrap instead of widening
            // the table.
            stack.Controls.Add(new Label
            {
                Text = "使用提示："
                    + "本插件用于帮助标准编写者快速整理标准文件格式，尽力使生成或整理"
                    + "后的文件符合 GB/T 1.1-2020 的编排要求；插件不能保证处理结果完全没有"
                    + "问题，请结合人工检查酌情使用。\r\n" +
                    "本软件面向 Microsoft Word 与 WPS：检查格式与表述、选段套格式、模板新建、修改意见表导出。",
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.FromArgb(249, 250, 252),
                Font = new Font("Microsoft YaHei UI", 9.5f),
                ForeColor = System.Drawing.Color.FromArgb(70, 76, 88),
                Padding = new Padding(12, 8, 12, 8),
                MaximumSize = new Size(ContentWidth - 164, 0), // 限宽，防止撑宽面板
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 16),
            });

            // 版权声明放进面板里，避免窄窗口里一长串文字乱弹。
            Panel legalPanel = new Panel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = System.Drawing.Color.FromArgb(248, 249, 251),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(12, 8, 12, 8),
                Margin = new Padding(0, 0, 0, 0),
            };
            legalPanel.Controls.Add(new Label
            {
                Text = "版权与免责声明\r\n" +
                    "本软件完全免费，不收取任何费用；如遇他人以本软件名义收费，请与作者核实。\r\n" +
                    "© " + DateTime.Now.Year + " GBTHelper。本软件按“现状”提供，作者不对使用结果作任何担保。\r\n" +
                    "本工具仅辅助排版与格式自查，不替代标准文本；发布文件的合规性由使用者自行负责。\r\n" +
                    "匿名统计：默认开启，仅在安装/升级/当天首次启动时上报版本号、系统类型、"
                        + "设备名称（计算机名）与随机设备标识，便于了解使用情况与区分机器；"
                        + "不含任何文档内容、文件名、用户名或路径，可在「设置」中随时关闭。",
                Font = new Font("Microsoft YaHei UI", 9f),
                ForeColor = System.Drawing.Color.FromArgb(90, 96, 108),
                MaximumSize = new Size(664, 0),
                AutoSize = true,
                Margin = Padding.Empty,
            });
            // The legal panel is the last item in the stack, so it sits at the bottom of the left
            // column.
            stack.Controls.Add(legalPanel);

            // 两列：左侧信息堆叠，右侧放二维码。
            TableLayoutPanel qrRow = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            // The left column takes the rest of the width. The right column is fixed at 164,
            // enough for the 152-pixel QR block plus its 10-pixel left margin.
            qrRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            qrRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 164f));
            qrRow.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // If the embedded image is missing, LoadEmbeddedPng returns null and BuildQrItem draws
            // a placeholder instead.
            Control contactQr = AboutForm.BuildQrItem("联系作者", AboutForm.LoadEmbeddedPng("qr-contact.png"));
            // This replaces the 6-pixel side margins that BuildQrItem gave the block with a single
            // left gap, so 10 + 152 fits inside the 164-pixel column.
            contactQr.Margin = new Padding(BottomGap, 0, 0, 0);
            qrRow.Controls.Add(stack, 0, 0);
            qrRow.Controls.Add(contactQr, 1, 0);

            // 两列表格加入滚动容器（超高时出现滚动条）。
            _content.Controls.Add(qrRow);
            // The returned panel goes into root row 0 and is the control FitContentHeight measures
            // and scrolls.
            return _content;
        }

        /// <summary>一个二维码包块：大图 + 标题。</summary>
        private static Control BuildQrItem(string caption, Image image)
        {
            // The block is 152 × 178: a 150-pixel-tall image, a 4-pixel gap, and a 22-pixel
            // caption ending at 176.
            Panel item = new Panel
            {
                Size = new Size(152, 178),
                Margin = new Padding(6, 0, 6, 0),
                BackColor = System.Drawing.Color.White,
            };
            // x = 11 centres the 130-pixel picture in the 152-pixel block, since (152 − 130) / 2 =
            // 11; Zoom keeps the image's aspect ratio inside that box.
            PictureBox pb = new PictureBox
            {
                Image = image ?? AboutForm.MakePlaceholder(caption),
                SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(130, 150),
                Location = new Point(11, 0),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.White,
            };
            Label lbl = new Label
            {
                Text = caption,
                Location = new Point(0, 154),
                Size = new Size(152, 22),
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Font = new Font("Microsoft YaHei UI", 9.5f, FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(60, 66, 78),
            };
            item.Controls.Add(pb);
            item.Controls.Add(lbl);
            return item;
        }

        /// <summary>无内嵌资源时的二维码占位：边框 + 提示文字，方便预览布局。</summary>
        private static Image MakePlaceholder(string caption)
        {
            // The 150 × 200 bitmap is returned to the caller and becomes the PictureBox image.
            Bitmap bmp = new Bitmap(150, 200);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(System.Drawing.Color.White);
                using (Pen pen = new Pen(System.Drawing.Color.FromArgb(200, 205, 212)))
                {
                    // The border is inset by 1 pixel, with a size of 148 × 198, so the whole
                    // rectangle stays inside the 150 × 200 bitmap.
                    g.DrawRectangle(pen, 1, 1, 148, 198);
                }
                using (Font f = new Font("Microsoft YaHei UI", 11f))
                using (Brush b = new SolidBrush(System.Drawing.Color.FromArgb(150, 156, 168)))
                {
                    string txt = "二维码后补";
                    SizeF sz = g.MeasureString(txt, f);
                    // Centres the text from its measured size. For example, a width of 90 gives an
                    // x of (150 − 90) / 2 = 30.
                    g.DrawString(txt, f, b, (150 - sz.Width) / 2f, (200 - sz.Height) / 2f);
                }
            }
            return bmp;
        }

        /// <summary>
        /// 从程序集内嵌资源按文件名（如 qr-contact.png）取图。没有则返回 null
        /// （BuildQrItem 会降级成占位图）。
        /// </summary>
        private static Image LoadEmbeddedPng(string fileName)
        {
            // The first resource name ending in the file name wins, compared without regard to
            // case. The second test also covers names with no dot before the file name.
            Assembly asm = Assembly.GetExecutingAssembly();
            string manifest = null;
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    manifest = name;
                    break;
                }
            }
            if (manifest == null)
            {
                return null;
            }
            // A listed resource can still yield no stream; that case returns null just as a
            // missing name does.
            using (Stream s = asm.GetManifestResourceStream(manifest))
            using (MemoryStream ms = new MemoryStream())
            {
                if (s == null)
                {
                    return null;
                }
                // The resource is copied into memory and rewound so Image.FromStream reads it from
                // the start.
                s.CopyTo(ms);
                ms.Position = 0;
                // GDI+ images made from a stream need that stream to stay open. Copying into a new
                // Bitmap gives an image that outlives both the memory stream and the temporary
                // image disposed here.
                using (Image img = Image.FromStream(ms))
                {
                    return new Bitmap(img); // 脱离 ms 的生命周期返回
                }
            }
        }

        // ---------------- 按钮栏 ----------------
        private Control BuildActions()
        {
            // The bar paints its own 1-pixel top separator on every repaint, across its current
            // width.
            Panel bar = new Panel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.FromArgb(250, 251, 253) };
            bar.Paint += (s, e) =>
            {
                using (Pen pen = new Pen(System.Drawing.Color.FromArgb(224, 229, 236)))
                {
                    e.Graphics.DrawLine(pen, 0, 0, bar.Width, 0);
                }
            };
            // The OK button returns OK as the dialog result and becomes the AcceptButton, so Enter
            // triggers it.
            Button okBtn = new Button
            {
                Text = "确定",
                DialogResult = DialogResult.OK,
                Width = 104,
                Height = 30,
                FlatStyle = FlatStyle.System,
                Margin = new Padding(0, 12, 12, 12),
            };
            // Heights are set to 30 here. FitButtonToText below may widen these buttons and may
            // raise their height for larger fonts.
            Button logBtn = UiFactory.MakeButton("打开日志目录", this.OnOpenLogDirectory, false);
            logBtn.Height = 30;
            logBtn.Margin = new Padding(0, 12, 8, 12);
            Button guideBtn = UiFactory.MakeButton("使用说明", this.OnShowGuide, false);
            guideBtn.Height = 30;
            Button probeBtn = UiFactory.MakeButton("环境诊断", this.OnProbeHost, false);
            probeBtn.Height = 30;
            Button updateBtn = UiFactory.MakeButton("检测升级", this.OnCheckUpdate, false);
            updateBtn.Height = 30;
            // The buttons are sized before they go into the flow bar, so the bar lays them out at
            // their final widths.
            FitButtonToText(okBtn, this.Font);
            FitButtonToText(logBtn, this.Font);
            FitButtonToText(guideBtn, this.Font);
            FitButtonToText(probeBtn, this.Font);
            FitButtonToText(updateBtn, this.Font);
            FlowLayoutPanel buttons = UiFactory.BuildButtonBar(okBtn, logBtn, probeBtn, guideBtn,
                updateBtn);
            buttons.Dock = DockStyle.Fill;
            bar.Controls.Add(buttons);
            AcceptButton = okBtn;
            return bar;
        }

        private void OnShowGuide(object sender, EventArgs e)
        {
            GBTHelperRibbon.ShowGuide();
        }

        private void OnProbeHost(object sender, EventArgs e)
        {
            GBTHelperRibbon.ProbeHostReport();
        }

        private void OnCheckUpdate(object sender, EventArgs e)
        {
            // Checking for updates happens inside this dialog's own update area rather than in a
            // separate window.
            CheckUpdateInPanel();
        }

        /// <summary>
        /// 打开日志目录（资源管理器定位到日志目录本身），便于手动取回日志。
        /// </summary>
        private void OnOpenLogDirectory(object sender, EventArgs e)
        {
            string message;
            // When the directory cannot be created or found, the reason from EnsureLogDir is
            // shown, with a generic text used if that reason is null.
            if (!Diag.EnsureLogDir(out message))
            {
                // 日志目录无法创建时直说原因，不静默吞掉。
                MessageBox.Show(this,
                    message ?? "无法定位日志目录。",
                    "GBTHelper — 打开日志目录", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string dir = Diag.LogDir;
            try
            {
                Diag.Log("AboutForm：用户点击「打开日志目录」→ " + dir);
                // The directory is quoted so paths with spaces reach explorer as a single
                // argument.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "\"" + dir + "\"",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Diag.Log("AboutForm：打开日志目录失败：" + ex.Message);
                // The directory path is included in the failure message so it can be opened by
                // hand.
                MessageBox.Show(this,
                    "打开日志目录失败：" + ex.Message + "\r\n\r\n目录位置：\r\n" + dir,
                    "GBTHelper — 打开日志目录", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // ---------------- 获取更新区域 ----------------
        private Control BuildUpdatePanel()
        {
            // The host starts hidden, matching root row 2 at zero height; ExpandUpdatePanel sets
            // both to show it.
            Panel host = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = System.Drawing.Color.FromArgb(250, 251, 253),
                Margin = Padding.Empty,
                Padding = new Padding(0, 8, 0, 12),
                Visible = false,
            };
            host.Paint += (s, e) =>
            {
                using (Pen pen = new Pen(System.Drawing.Color.FromArgb(224, 229, 236)))
                {
                    e.Graphics.DrawLine(pen, 0, 0, host.Width, 0);
                }
            };
            _updateHost = host;

            // Rows: a 26-pixel header, the log filling the rest, and a 40-pixel button footer that
            // ShowUpdateActions can collapse to 0.
            TableLayoutPanel box = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = System.Drawing.Color.Transparent,
            };
            box.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            box.RowStyles.Add(new RowStyle(SizeType.Absolute, 26f));
            box.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            box.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f)); // 默认展开：有操作按钮区
            _updateBox = box;

            TableLayoutPanel header = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            // A fixed 64-pixel column for the collapse link; the status label takes the remaining
            // width.
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 64f));

            _updateStatus = new Label
            {
                Text = "检查更新",
                AutoSize = false,
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Font = new Font("Microsoft YaHei UI", 9f, FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(40, 48, 62),
                Margin = Padding.Empty,
            };
            header.Controls.Add(_updateStatus, 0, 0);

            LinkLabel close = new LinkLabel
            {
                Text = "收起",
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleRight,
                Margin = Padding.Empty,
            };
            // Collapsing only hides the area and shrinks the window; it does not cancel a check or
            // download that is running.
            close.LinkClicked += (s, e) => this.CollapseUpdatePanel();
            header.Controls.Add(close, 1, 0);

            box.Controls.Add(header, 0, 0);

            // Read-only and wrapped, this multi-line box is the panel's running log;
            // AppendUpdateLog keeps it scrolled to the newest line.
            _updateLog = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                WordWrap = true,
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = System.Drawing.Color.White,
                ForeColor = System.Drawing.Color.FromArgb(54, 62, 76),
                Font = new Font("Microsoft YaHei UI", 9f),
                Margin = new Padding(0, 0, 0, 6),
            };
            box.Controls.Add(_updateLog, 0, 1);

            TableLayoutPanel footer = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            // The progress bar fills the stretching first column, and the three buttons take
            // auto-sized columns to its right in this order: web download, skip, then update.
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            _updateBar = new ProgressBar
            {
                Dock = DockStyle.Fill,
                Visible = false,
                Margin = new Padding(0, 8, 8, 8),
            };
            footer.Controls.Add(_updateBar, 0, 0);

            _updateOpen = UiFactory.MakeButton("网页下载", (s, e) => this.OpenDownloadPage(),
                false);
            FitButtonToText(_updateOpen, this.Font);
            _updateOpen.Visible = false;
            footer.Controls.Add(_updateOpen, 1, 0);

            _updateSkip = UiFactory.MakeButton("跳过此版本", (s, e) => this.SkipCurrentVersion(),
                false);
            FitButtonToText(_updateSkip, this.Font);
            _updateSkip.Visible = false;
            footer.Controls.Add(_updateSkip, 2, 0);

            _updateGo = UiFactory.MakeButton("立即更新", (s, e) => this.OnUpdateGoClick(),
                false);
            FitButtonToText(_updateGo, this.Font);
            // The Go button stays disabled until a check finds a newer version or a cached
            // installer is found.
            _updateGo.Enabled = false;
            footer.Controls.Add(_updateGo, 3, 0);

            box.Controls.Add(footer, 0, 2);

            host.Controls.Add(box);
            return host;
        }

        // ---------------- 折叠/展开 ----------------

        private void ExpandUpdatePanel()
        {
            // Returns early when the area is already open, so repeated calls do not refit the
            // window.
            if (_updateRowHeight == UpdatePanelHeight && _updateHost.Visible)
            {
                return;
            }
            _updateRowHeight = UpdatePanelHeight;
            _updateHost.Visible = true;
            // The row-count check guards against the root layout not having its three rows.
            if (_root != null && _root.RowStyles.Count > 2)
            {
                _root.RowStyles[2].Height = UpdatePanelHeight;
            }
            // The window grows by the panel height, or starts scrolling if that would exceed the
            // screen cap.
            this.FitContentHeight();
        }

        private void CollapseUpdatePanel()
        {
            // Clears the row height used by FitContentHeight, hides the host and zeroes the row,
            // then refits so the window shrinks back.
            _updateRowHeight = 0;
            _updateHost.Visible = false;
            if (_root != null && _root.RowStyles.Count > 2)
            {
                _root.RowStyles[2].Height = 0;
            }
            this.FitContentHeight();
        }

        // ---------------- 更新面板：日志 / 状态 ----------------

        private void AppendUpdateLog(string line, bool withStamp = true)
        {
            if (_updateLog == null)
            {
                return;
            }
            // A stamp looks like "[14:05:09] "; note lines that pass withStamp false are indented
            // under their heading without a time.
            string prefix = withStamp ? "[" + DateTime.Now.ToString("HH:mm:ss") + "] " : string.Empty;
            _updateLog.AppendText(prefix + line + Environment.NewLine);
            // Moving the caret to the end and scrolling keeps the newest line in view.
            _updateLog.SelectionStart = _updateLog.TextLength;
            _updateLog.SelectionLength = 0;
            _updateLog.ScrollToCaret();
        }

        private void ClearUpdateLog()
        {
            if (_updateLog != null)
            {
                _updateLog.Clear();
            }
        }

        // ---------------- 检测 ----------------

        private void CheckUpdateInPanel()
        {
            // Clicks while a check or download is running are ignored.
            if (_updateBusy)
            {
                return;
            }

            // The panel is reset before the worker starts: buttons off, bar hidden, and any
            // previous version and installer path cleared, so stale state from a prior run cannot
            // be acted on.
            _updateBusy = true;
            this.ExpandUpdatePanel();
            this.ClearUpdateLog();
            _updateStatus.Text = "正在检测更新…";
            _updateStatus.ForeColor = System.Drawing.Color.FromArgb(40, 48, 62);
            _updateGo.Enabled = false;
            _updateGo.Text = "立即更新";
            _updateSkip.Visible = false;
            _updateBar.Visible = false;
            _downloadedPath = null;
            _updateInfo = null;

            AppendUpdateLog("当前版本 " + UpdateService.CurrentVersion, withStamp: true);

            // 检测/下载都在工作线程，不阻塞界面。
            System.Threading.Tasks.Task.Run(() =>
            {
                // The check runs off the UI thread. Its result, which may be null, is passed to
                // UiThread.Post, and ApplyCheckResult then updates the controls.
                UpdateCheckResult result = UpdateService.Check();
                UiThread.Post(() => ApplyCheckResult(result, manual: true));
            });
        }

        /// <summary>
        /// Four outcomes, checked in order: a null result is reported as a timeout, a failed result
        /// shows its error, no newer version reports up to date, and anything else offers the new
        /// version.
        /// </summary>
        private void ApplyCheckResult(UpdateCheckResult result, bool manual)
        {
            // The busy flag is cleared first, so every branch below leaves the panel ready for
            // another check.
            _updateBusy = false;
            this.ClearUpdateLog();

            if (result == null)
            {
                _updateStatus.Text = "检测超时";
                _updateStatus.ForeColor = System.Drawing.Color.FromArgb(190, 90, 30);
                AppendUpdateLog("检测超时：12 秒内没有拿到结果。", withStamp: true);
                AppendUpdateLog("可以稍后再试，或点右下「网页下载」到官网手动下载。",
                    withStamp: true);
                // After a timeout or failure, only the web-download button is shown.
                ShowUpdateActions(false, false, showOpen: true);
                return;
            }

            if (!result.Ok)
            {
                _updateStatus.Text = "检测失败";
                _updateStatus.ForeColor = System.Drawing.Color.FromArgb(190, 60, 50);
                AppendUpdateLog(result.Error ?? "检测失败。", withStamp: true);
                AppendUpdateLog("网络恢复后再点一次「检测升级」；不影响正常使用。"
                    + "也可以点右下「网页下载」。",
                    withStamp: true);
                ShowUpdateActions(false, false, showOpen: true);
                return;
            }

            // The check is recorded only when it succeeded, whether or not a newer version exists.
            UpdateService.MarkChecked();

            if (!result.HasNew)
            {
                _updateStatus.Text = "已是最新版本";
                _updateStatus.ForeColor = System.Drawing.Color.FromArgb(40, 140, 80);
                AppendUpdateLog(string.Format(
                    "线上版本 {0}，本地 {1}，没有更新。",
                    result.Info.Version, UpdateService.CurrentVersion), withStamp: true);
                ShowUpdateActions(false, false);
                return;
            }

            _updateInfo = result.Info;
            _updateStatus.Text = "发现新版本 " + result.Info.Version;
            _updateStatus.ForeColor = System.Drawing.Color.FromArgb(24, 90, 190);
            AppendUpdateLog(string.Format(
                "当前 {0}  →  新版本 {1}",
                UpdateService.CurrentVersion, result.Info.Version), withStamp: true);
            if (result.Info.Notes.Count > 0)
            {
                AppendUpdateLog("更新内容：", withStamp: true);
                foreach (string note in result.Info.Notes)
                {
                    AppendUpdateLog("  · " + note, withStamp: false);
                }
            }
            // Only the first file's size is shown, in MB, while the count covers all files. For
            // example, 15728640 bytes gives 15728640 / 1048576 = 15.0 MB; with no files the size
            // shows 0.
            AppendUpdateLog(string.Format(
                "安装包 {0:F1} MB，共 {1} 个下载源。",
                result.Info.Files.Count > 0 ? result.Info.Files[0].Size / 1048576.0 : 0,
                result.Info.Files.Count), withStamp: true);

            _updateGo.Text = "立即更新";
            // A forced update hides the skip button.
            ShowUpdateActions(showGo: true, showSkip: !result.Info.Force);

            // 已下过同一版安装包且 SHA-256 校验通过就直接复用，不重新下载。
            this.UseCachedInstaller(result.Info);
        }

        /// <summary>
        /// 复用之前下载且校验通过的安装包；没有可用的安装包则不做任何事。
        /// </summary>
        private void UseCachedInstaller(UpdateInfo info)
        {
            // A null result means no verified installer for this version is cached, and the panel
            // keeps the "download" state.
            string cached = UpdateService.FindCachedInstaller(info);
            if (cached == null)
            {
                return;
            }

            _downloadedPath = cached;
            _updateStatus.Text = "安装包已就绪（校验一致）";
            _updateStatus.ForeColor = System.Drawing.Color.FromArgb(40, 140, 80);
            AppendUpdateLog("安装包上次已下载并通过 SHA-256 校验，无需重新下载。", withStamp: true);
            // ShowUpdateActions resets the Go text, so the "run installer" label and refit must
            // come after it.
            ShowUpdateActions(showGo: true, showSkip: false);
            _updateGo.Text = "运行安装包";
            FitButtonToText(_updateGo, Font);
            _updateGo.Enabled = true;
        }

        private void ShowUpdateActions(bool showGo, bool showSkip)
        {
            ShowUpdateActions(showGo, showSkip, showOpen: false);
        }

        /// <summary>
        /// Each button's Visible and Enabled follow the same flag. The Go text is reset to "update
        /// now" every time, so callers that need another label set it afterwards. The footer row
        /// collapses to 0 when no button is shown.
        /// </summary>
        private void ShowUpdateActions(bool showGo, bool showSkip, bool showOpen)
        {
            if (_updateGo != null)
            {
                _updateGo.Visible = showGo;
                _updateGo.Enabled = showGo;
                _updateGo.Text = "立即更新";
            }
            if (_updateSkip != null)
            {
                _updateSkip.Visible = showSkip;
                _updateSkip.Enabled = showSkip;
            }
            if (_updateOpen != null)
            {
                _updateOpen.Visible = showOpen;
                _updateOpen.Enabled = showOpen;
            }
            if (_updateBox != null && _updateBox.RowStyles.Count > 2)
            {
                _updateBox.RowStyles[2].Height = (showGo || showSkip || showOpen) ? 40 : 0;
            }
        }

        /// <summary>
        /// Records the skip only when a version is loaded; the panel collapses in either case.
        /// </summary>
        private void SkipCurrentVersion()
        {
            if (_updateInfo != null)
            {
                UpdateService.MarkSkipped(_updateInfo.Version);
                AppendUpdateLog("已跳过版本 " + _updateInfo.Version + "，下个版本仍会提示。", withStamp: true);
            }
            this.CollapseUpdatePanel();
        }

        // ---------------- 下载 / 启动安装 ----------------

        private void OnUpdateGoClick()
        {
            // With an installer already known, the click launches it even while another run is
            // busy.
            if (_downloadedPath != null)
            {
                RunInstaller(_downloadedPath);
                return;
            }
            if (_updateInfo == null || _updateBusy)
            {
                return;
            }

            // The marquee style shows activity until the first known percentage arrives.
            _updateBusy = true;
            _updateGo.Enabled = false;
            _updateSkip.Enabled = false;
            _updateBar.Visible = true;
            _updateBar.Style = ProgressBarStyle.Marquee;
            _updateStatus.Text = "正在下载…";
            _updateStatus.ForeColor = System.Drawing.Color.FromArgb(24, 90, 190);
            AppendUpdateLog("开始下载 " + _updateInfo.Version + "…", withStamp: true);

            // The version is captured locally so the worker downloads the one chosen now, even if
            // the field changes later.
            UpdateInfo info = _updateInfo;
            System.Threading.Tasks.Task.Run(() =>
            {
                string error;
                string path = UpdateService.Download(info, (percent, done, total) =>
                {
                    UiThread.Post(() =>
                    {
                        // A negative percent means the total size is unknown, so only the
                        // downloaded amount is shown.
                        if (percent >= 0)
                        {
                            // The bar switches from marquee to continuous once, on the first known
                            // percentage. For example, 5242880 of 20971520 bytes at 25 shows "25%
                            // (5.0/20.0 MB)".
                            if (_updateBar.Style != ProgressBarStyle.Continuous)
                            {
                                _updateBar.Style = ProgressBarStyle.Continuous;
                                _updateBar.Maximum = 100;
                            }
                            // Values over 100 are clamped to the bar's maximum.
                            _updateBar.Value = Math.Min(100, percent);
                            _updateStatus.Text = string.Format(
                                "正在下载… {0}%（{1:F1}/{2:F1} MB）",
                                percent, done / 1048576.0, total / 1048576.0);
                        }
                        else
                        {
                            _updateStatus.Text = string.Format(
                                "正在下载… {0:F1} MB", done / 1048576.0);
                        }
                    });
                }, out error);

                // Runs once after Download returns. A null path means failure, and the error from
                // the out parameter is logged.
                UiThread.Post(() =>
                {
                    _updateBusy = false;
                    _updateSkip.Enabled = true;
                    if (path == null)
                    {
                        _updateBar.Visible = false;
                        _updateStatus.Text = "下载失败";
                        _updateStatus.ForeColor = System.Drawing.Color.FromArgb(190, 60, 50);
                        AppendUpdateLog("下载失败：" + (error ?? "未知原因"), withStamp: true);
                        AppendUpdateLog("已自动重试并换源。可以再点「立即更新」，或点右下「网页下载」。",
                            withStamp: true);
                        ShowUpdateActions(showGo: true,
                            showSkip: _updateInfo != null && !_updateInfo.Force, showOpen: true);
                        // The retry label is set after ShowUpdateActions, which would otherwise
                        // reset the text.
                        _updateGo.Text = "重试下载";
                        return;
                    }

                    // Storing the path makes the next Go click run the installer instead of
                    // downloading again.
                    _downloadedPath = path;
                    _updateBar.Visible = false;
                    _updateStatus.Text = "下载完成，校验通过";
                    _updateStatus.ForeColor = System.Drawing.Color.FromArgb(40, 140, 80);
                    AppendUpdateLog("安装包已下载并通过 SHA-256 校验。", withStamp: true);
                    AppendUpdateLog(path, withStamp: true);
                    AppendUpdateLog("点「运行安装包」后，安装程序会要求先保存文档并关闭所有 Word 窗口。", withStamp: true);
                    // The skip button is hidden once an installer is ready.
                    ShowUpdateActions(showGo: true, showSkip: false);
                    _updateGo.Text = "运行安装包";
                    FitButtonToText(_updateGo, Font);
                    _updateGo.Enabled = true;
                });
            });
        }

        private void OpenDownloadPage()
        {
            try
            {
                // Shell execution hands the address to the default browser; a failure is logged
                // and reported in the panel.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "https://download.example/") { UseShellExecute = true });
                AppendUpdateLog("已在浏览器打开下载页。", withStamp: true);
            }
            catch (Exception ex)
            {
                Diag.Log("AboutForm：打开下载页失败 " + ex.Message);
                AppendUpdateLog("打不开浏览器，请手动访问官网下载页。",
                    withStamp: true);
            }
        }

        private void RunInstaller(string path)
        {
            try
            {
                // Shell execution lets Windows open the installer file by its type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
                { UseShellExecute = true });
                AppendUpdateLog("已启动安装程序。安装过程中请保持 Word 关闭。", withStamp: true);
                _updateStatus.Text = "已启动安装程序";
            }
            catch (Exception ex)
            {
                // On failure the path stays in _downloadedPath, so clicking Go again tries to
                // launch the same file, and the path is logged for running it by hand.
                Diag.Log("AboutForm：启动安装包失败 " + ex);
                _updateStatus.Text = "启动安装程序失败";
                _updateStatus.ForeColor = System.Drawing.Color.FromArgb(190, 60, 50);
                AppendUpdateLog("启动失败：" + ex.Message, withStamp: true);
                AppendUpdateLog("可以手动双击：" + path, withStamp: true);
            }
        }

        /// <summary>
        /// 外部「立即更新」的落点：复用（或打开）关于窗口、展开更新区域、直接填入
        /// 待用的更新并亮出按钮。已打开的窗口用 BeginInvoke 排队处理，新窗口在 OnLoad 里处理，绝不阻塞。
        /// </summary>
        internal static void ShowWithUpdate(System.Windows.Forms.IWin32Window owner, GBTHelper.Update.UpdateInfo info)
        {
            // The first open AboutForm that is not disposed is reused. The work is queued with
            // BeginInvoke onto that form's thread, and the form is brought forward.
            foreach (Form form in Application.OpenForms)
            {
                AboutForm about = form as AboutForm;
                if (about != null && !about.IsDisposed)
                {
                    about.BeginInvoke(new MethodInvoker(() =>
                    {
                        about.ExpandUpdatePanel();
                        about.ShowQueuedUpdate(info);
                    }));
                    about.Activate();
                    return;
                }
            }

            // With no open form, the update is stored on a new form and applied by OnLoad through
            // FlushQueuedUpdate once Show loads it.
            AboutForm newForm = new AboutForm();
            newForm._queuedUpdate = info;
            newForm.Show(owner);
        }

        /// <summary>
        /// 为按钮按文字撑宽，避免长文字被裁；
        /// 宽度=文字宽+左右内边距，高度跟随字号。进 FlowLayoutPanel 前调用。
        /// </summary>
        internal static void FitButtonToText(Button button, Font font)
        {
            if (button == null)
            {
                return;
            }
            Font useFont = font ?? button.Font;
            if (useFont == null)
            {
                return;
            }

            // AutoSize is turned off so the measured width set here is the one kept.
            button.AutoSize = false;
            Size ts = TextRenderer.MeasureText(button.Text ?? string.Empty, useFont);
            // The 28 pixels add about 14 on each side. For example, text 60 wide needs 88: a
            // 75-wide button grows to 88, while a 104-wide button stays at 104, because width only
            // grows.
            int width = ts.Width + 28;          // 左右各约 14px
            if (width > button.Width)
            {
                button.Width = width;
            }
            // Height is at least 30, or the font height plus 14. For example, a font height of 17
            // gives 31.
            button.Height = Math.Max(30, useFont.Height + 14);
        }
    }
}
