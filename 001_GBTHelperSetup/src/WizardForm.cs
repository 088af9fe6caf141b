/*
 * A Windows Forms wizard that shows the probed environment, collects install options and runs
 * install or uninstall. The constructor lays out controls at 96 DPI, picks a starting directory,
 * scales once through Dpi.Apply and probes via ReloadEnv. StartInstall and StartUninstall copy
 * their inputs on the UI thread and hand a delegate to Run, which starts a background thread. Step
 * events and the final result come back through BeginInvoke to ShowStep and Finish. _busy and the
 * volatile _cancel flag tie the Close button and form closing to the running job.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GBTHelper.Setup
{
    /// <summary>
    /// 安装向导：上面是运行环境（缺的运行库可直接下载），中间是安装选项，下面是步骤、进度与日志。
    /// 按 96 DPI 排版，最后交给 Dpi 统一放大。
    /// </summary>
    internal sealed class WizardForm : Form
    {
        private readonly bool _uninstallMode;
        /// <summary>
        /// Holds the last result of Engine.Probe for the directory in the text box; it is replaced
        /// on each ReloadEnv, including after every job.
        /// </summary>
        private EnvReport _env;
        /// <summary>
        /// Set on the UI thread by the Close button or a close attempt, and read on the worker
        /// through the Func&lt;bool&gt; passed to Engine; volatile so the worker sees the change.
        /// </summary>
        private volatile bool _cancel;
        /// <summary>
        /// True from Run until Finish and touched only on the UI thread. While it is set, the form
        /// can't close and changing the scope radio doesn't overwrite the directory.
        /// </summary>
        private bool _busy;

        private readonly Label _osValue = new Label();
        private readonly Label _netValue = new Label();
        private readonly Label _vstoValue = new Label();
        private readonly Label _hostValue = new Label();
        private readonly Label _installedValue = new Label();
        private readonly Button _btnNet = new Button();
        private readonly Button _btnVsto = new Button();
        private readonly Button _btnWps = new Button();

        private readonly TextBox _txtDir = new TextBox();
        private readonly Button _btnBrowse = new Button();
        private readonly RadioButton _rdoPerUser = new RadioButton();
        private readonly RadioButton _rdoAllUsers = new RadioButton();
        private readonly CheckBox _chkRuntime = new CheckBox();
        private readonly CheckBox _chkStartWord = new CheckBox();
        private readonly CheckBox _chkTemplates = new CheckBox();
        private readonly CheckBox _chkUninstallEntry = new CheckBox();
        private readonly CheckBox _chkRemoveConfig = new CheckBox();
        private readonly GroupBox _options = new GroupBox();

        private readonly ListView _steps = new ListView();
        private readonly ProgressBar _progress = new ProgressBar();
        private readonly TextBox _log = new TextBox();
        private readonly Button _btnInstall = new Button();
        private readonly Button _btnUninstall = new Button();
        private readonly Button _btnClose = new Button();

        public WizardForm(bool uninstallMode)
        {
            _uninstallMode = uninstallMode;
            Text = "GB/T 1.1 标准编写助手 " + (uninstallMode ? "卸载" : "安装") + "（" + Ctx.Version + "）";
            Font = new Font("Microsoft YaHei UI", 9f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 660);

            var title = new Label
            {
                Text = uninstallMode ? "卸载 GB/T 1.1 标准编写助手" : "安装 GB/T 1.1 标准编写助手（Word / WPS 加载项）",
                Font = new Font(Font.FontFamily, 12f, FontStyle.Bold),
                Bounds = new Rectangle(16, 12, 600, 26),
            };
            Controls.Add(title);

            // ---- 运行环境
            var env = new GroupBox { Text = "运行环境", Bounds = new Rectangle(16, 44, 608, 154) };
            AddEnvRow(env, 0, "操作系统", _osValue, null);
            AddEnvRow(env, 1, ".NET Framework", _netValue, _btnNet);
            AddEnvRow(env, 2, "VSTO 运行时", _vstoValue, _btnVsto);
            AddEnvRow(env, 3, "Word / WPS", _hostValue, _btnWps);
            AddEnvRow(env, 4, "已安装版本", _installedValue, null);
            _btnNet.Text = "下载 .NET 4.8";
            _btnVsto.Text = "下载 VSTO 运行时";
            _btnWps.Text = "WPS 下载页";
            _btnNet.Click += delegate
            {
                Downloader.Start(this, _btnNet, Engine.UrlNetFx48File, Engine.FileNetFx48, ".NET Framework 4.8", Engine.UrlNetFx48,
                    Engine.IsChineseSimplified ? Engine.UrlNetFx48Chs : null, Engine.FileNetFx48Chs, ".NET 4.8 中文语言包");
            };
            _btnVsto.Click += delegate { Downloader.Start(this, _btnVsto, Engine.UrlVstoFile, Engine.FileVsto, "VSTO 运行时", Engine.UrlVsto); };
            _btnWps.Click += delegate
            {
                try { Process.Start(Engine.UrlWps); }
                catch (Exception ex) { MessageBox.Show(this, "无法打开浏览器：" + ex.Message + "\r\n\r\n请手动访问：" + Engine.UrlWps, "WPS", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            };
            Controls.Add(env);

            // ---- 安装选项
            _options.Text = "安装选项";
            _options.Bounds = new Rectangle(16, 200, 608, 160);
            _options.Controls.Add(new Label { Text = "安装位置", Bounds = new Rectangle(12, 24, 70, 20) });
            _txtDir.Bounds = new Rectangle(84, 21, 420, 23);
            _btnBrowse.Text = "浏览…";
            _btnBrowse.Bounds = new Rectangle(512, 20, 80, 25);
            _btnBrowse.Click += OnBrowse;
            _rdoPerUser.Text = "仅为我安装";
            _rdoPerUser.Bounds = new Rectangle(84, 50, 160, 22);
            _rdoAllUsers.Text = "为本机所有用户安装（需要管理员）";
            _rdoAllUsers.Bounds = new Rectangle(250, 50, 300, 22);
            // Both radios share one container, so toggling either one fires this handler. It
            // resets the directory to that scope's default and discards a browsed path.
            _rdoPerUser.CheckedChanged += delegate { if (!_busy) _txtDir.Text = _rdoPerUser.Checked ? Ctx.PerUserDir : Ctx.DefaultProgramDir; };
            _chkRuntime.Text = "缺 VSTO 运行时时联网自动补装";
            _chkRuntime.Bounds = new Rectangle(12, 78, 290, 22);
            _chkStartWord.Text = "装完启动 Word 验证加载项";
            _chkStartWord.Bounds = new Rectangle(310, 78, 290, 22);
            _chkTemplates.Text = "清空旧的模板缓存";
            _chkTemplates.Bounds = new Rectangle(12, 104, 290, 22);
            _chkUninstallEntry.Text = "写入「程序和功能」卸载项";
            _chkUninstallEntry.Bounds = new Rectangle(310, 104, 290, 22);
            _chkRemoveConfig.Text = "卸载时一并删除规则配置";
            _chkRemoveConfig.Bounds = new Rectangle(12, 130, 290, 22);
            // Checkbox defaults come from a fresh InstallOptions; remove-config has no such
            // default and starts unchecked.
            var defaults = new InstallOptions();
            _chkRuntime.Checked = defaults.AutoDownloadRuntime;
            _chkStartWord.Checked = defaults.AutoStartWord;
            _chkTemplates.Checked = defaults.ClearTemplates;
            _chkUninstallEntry.Checked = defaults.RegisterUninstallEntry;
            _options.Controls.AddRange(new Control[] { _txtDir, _btnBrowse, _rdoPerUser, _rdoAllUsers, _chkRuntime, _chkStartWord, _chkTemplates, _chkUninstallEntry, _chkRemoveConfig });
            Controls.Add(_options);

            // ---- 步骤、进度、日志
            _steps.View = View.Details;
            _steps.FullRowSelect = true;
            _steps.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _steps.Bounds = new Rectangle(16, 368, 608, 140);
            _steps.Columns.Add("步骤", 170);
            _steps.Columns.Add("状态", 60);
            _steps.Columns.Add("说明", 350);
            Controls.Add(_steps);
            _progress.Bounds = new Rectangle(16, 514, 608, 14);
            Controls.Add(_progress);
            _log.Multiline = true;
            _log.ReadOnly = true;
            _log.ScrollBars = ScrollBars.Vertical;
            _log.Bounds = new Rectangle(16, 534, 608, 80);
            Controls.Add(_log);

            _btnInstall.Text = "安装";
            _btnInstall.Bounds = new Rectangle(352, 622, 86, 28);
            _btnInstall.Click += delegate { StartInstall(); };
            _btnUninstall.Text = "卸载";
            _btnUninstall.Bounds = new Rectangle(444, 622, 86, 28);
            _btnUninstall.Click += delegate { StartUninstall(); };
            _btnClose.Text = "关闭";
            _btnClose.Bounds = new Rectangle(536, 622, 86, 28);
            // While a job runs, this button reads 取消. It only raises the cancel flag and disables
            // itself; the worker decides when to stop, and Finish re-enables the button.
            _btnClose.Click += delegate { if (_busy) { _cancel = true; _btnClose.Enabled = false; } else Close(); };
            Controls.AddRange(new Control[] { _btnInstall, _btnUninstall, _btnClose });

            // An existing install wins; otherwise administrators default to the all-users folder
            // and everyone else to the per-user one.
            string dir = Engine.FindInstalledDir(null) ?? (Ctx.IsAdmin ? Ctx.DefaultProgramDir : Ctx.PerUserDir);
            // Any directory other than the all-users default counts as per-user, so a custom path
            // such as D:\Tools\GBTHelper selects 仅为我安装.
            bool perUser = !string.Equals(dir, Ctx.DefaultProgramDir, StringComparison.OrdinalIgnoreCase);
            _rdoPerUser.Checked = perUser;
            _rdoAllUsers.Checked = !perUser;
            // Set after the radios, because checking them can fire the handler that overwrites the
            // text box; this line restores the chosen directory.
            _txtDir.Text = dir;

            if (uninstallMode)
            {
                _btnInstall.Visible = false;
                // In uninstall mode, only the remove-config checkbox stays usable inside the
                // options group.
                foreach (Control c in _options.Controls) c.Enabled = c == _chkRemoveConfig;
                AcceptButton = _btnUninstall;
            }
            else AcceptButton = _btnInstall;

            Log.Line += OnLogLine;
            // Log.Line is static, so the handler is removed on close; otherwise the log would keep
            // calling into a disposed form.
            FormClosed += delegate { Log.Line -= OnLogLine; };
            // Closing during a job is refused and turned into a cancel request; the user closes
            // again after Finish.
            FormClosing += (s, e) => { if (_busy) { e.Cancel = true; _cancel = true; } };

            // Called after every control exists, so one pass scales the whole 96-DPI layout.
            Dpi.Apply(this);
            // Runs after the directory is set, because Probe is given that directory.
            ReloadEnv();
        }

        private static void AddEnvRow(GroupBox box, int row, string name, Label value, Button action)
        {
            // Rows are 26 units apart starting at y = 22, so row 4 starts at y = 126. With an
            // action button, the value label narrows from 470 to 340 to leave room for it.
            int y = 22 + row * 26;
            box.Controls.Add(new Label { Text = name, Bounds = new Rectangle(12, y + 3, 110, 20) });
            value.Bounds = new Rectangle(124, y + 3, action == null ? 470 : 340, 20);
            value.AutoEllipsis = true;
            box.Controls.Add(value);
            if (action == null) return;
            action.Bounds = new Rectangle(470, y, 126, 25);
            // Buttons start hidden; ReloadEnv shows each one only when its component is missing.
            action.Visible = false;
            box.Controls.Add(action);
        }

        /// <summary>重新探测运行环境并刷新上面几行（装完运行库后 Downloader 也会调它）。</summary>
        public void ReloadEnv()
        {
            _env = Engine.Probe(_txtDir.Text);
            _osValue.Text = _env.OsText + (_env.OsSupported ? "" : " —— " + _env.OsProblem);
            _osValue.ForeColor = _env.OsSupported ? SystemColors.ControlText : Color.Firebrick;
            _netValue.Text = _env.NetFxText + (string.IsNullOrEmpty(_env.NewerDotnet) ? "" : "（另有 .NET " + _env.NewerDotnet + "，不能代替 4.8）");
            _netValue.ForeColor = _env.NetFxOk ? SystemColors.ControlText : Color.Firebrick;
            _vstoValue.Text = _env.VstoOk ? "已安装" : "未安装 —— Word 要靠它加载本加载项";
            _vstoValue.ForeColor = _env.VstoOk ? SystemColors.ControlText : Color.Firebrick;
            _hostValue.Text = _env.OfficeText != null ? _env.OfficeText + (_env.WpsOk ? "；WPS" : "")
                            : _env.WpsOk ? "WPS" : "既没有 Word 也没有 WPS";
            _hostValue.ForeColor = _env.AnyHost ? SystemColors.ControlText : Color.Firebrick;
            _installedValue.Text = (_env.InstalledVersion ?? "无") + (_env.WordRunning ? "（Word 正在运行，装完需重开 Word）" : "");
            _btnNet.Visible = !_env.NetFxOk;
            _btnVsto.Visible = !_env.VstoOk;
            _btnWps.Visible = !_env.AnyHost;
            // Uninstall is offered in uninstall mode or when an installed version was found, and
            // never while a job runs.
            _btnUninstall.Enabled = !_busy && (_uninstallMode || _env.InstalledVersion != null);
        }

        /// <summary>
        /// Trailing separators are trimmed only for the comparison: D:\Apps becomes
        /// D:\Apps\GBTHelper, while D:\Apps\GBTHelper\ is kept as chosen.
        /// </summary>
        private void OnBrowse(object sender, EventArgs e)
        {
            // 卸载会删掉整个安装目录，所以装进所选文件夹下的 GBTHelper 子目录（所选的已是 GBTHelper 时除外）。
            using (var dlg = new FolderBrowserDialog { Description = "选择安装位置", SelectedPath = _txtDir.Text })
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    _txtDir.Text = string.Equals(Path.GetFileName(dlg.SelectedPath.TrimEnd('\\', '/')), "GBTHelper", StringComparison.OrdinalIgnoreCase)
                        ? dlg.SelectedPath : Path.Combine(dlg.SelectedPath, "GBTHelper");
        }

        private void OnLogLine(string line)
        {
            // Log lines arrive on whatever thread writes them, usually the worker, so the append
            // is posted to the UI thread. Nothing is shown before the handle exists or after
            // disposal, and an exception from a handle torn down in between is swallowed.
            if (IsDisposed || !IsHandleCreated) return;
            try { BeginInvoke((MethodInvoker)delegate { _log.AppendText(line + Environment.NewLine); }); }
            catch { }
        }

        private void StartInstall()
        {
            // Options are copied from the controls here on the UI thread, so the worker never
            // reads controls.
            var o = new InstallOptions
            {
                InstallDir = _txtDir.Text.Trim(),
                PerUser = _rdoPerUser.Checked,
                AutoDownloadRuntime = _chkRuntime.Checked,
                AutoStartWord = _chkStartWord.Checked,
                ClearTemplates = _chkTemplates.Checked,
                RegisterUninstallEntry = _chkUninstallEntry.Checked,
            };
            // A blank or all-whitespace directory is rejected before anything runs.
            if (o.InstallDir.Length == 0) { MessageBox.Show(this, "请先选择安装位置。", "安装", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            Run("安装", Engine.InstallSteps, (report, cancelled) => Engine.Install(o, report, cancelled));
        }

        private void StartUninstall()
        {
            // Prefers the install that Engine finds from the typed path and falls back to the
            // typed path itself. The same directory is shown in the confirmation and passed to
            // Uninstall.
            string dir = Engine.FindInstalledDir(_txtDir.Text.Trim()) ?? _txtDir.Text.Trim();
            if (MessageBox.Show(this, "确定要卸载吗？\r\n\r\n将删除：" + dir + "\r\n以及加载项注册、信任条目、模板与日志。", "卸载",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Read before the worker starts, like the directory, so the closure holds plain
            // values.
            bool removeConfig = _chkRemoveConfig.Checked;
            Run("卸载", Engine.UninstallSteps, (report, cancelled) => Engine.Uninstall(dir, removeConfig, report, cancelled));
        }

        /// <summary>在后台线程跑安装 / 卸载，步骤事件回到界面线程更新列表与进度。</summary>
        private void Run(string what, string[] steps, Func<Action<StepEvent>, Func<bool>, InstallResult> work)
        {
            _busy = true;
            _cancel = false;
            // Uninstall stays disabled until Finish, where ReloadEnv decides it again; install is
            // re-enabled directly.
            _btnInstall.Enabled = _btnUninstall.Enabled = false;
            _options.Enabled = false;
            _btnClose.Text = "取消";
            _log.Clear();
            _progress.Value = 0;
            _steps.Items.Clear();
            // Adds one row per step name, each starting as 等待, the same text StateText gives for a
            // pending state; ShowStep addresses the rows by index.
            foreach (string s in steps) _steps.Items.Add(new ListViewItem(new[] { s, "等待", "" }));

            var t = new Thread(() =>
            {
                InstallResult r;
                // Each step event is posted to the UI thread, and the cancel check reads the
                // shared flag. An exception from the job becomes a failed result and is also
                // logged, so Finish still runs.
                try { r = work(ev => BeginInvoke((MethodInvoker)delegate { ShowStep(ev); }), () => _cancel); }
                catch (Exception ex) { r = new InstallResult { Success = false, Summary = what + "出错：" + ex.Message }; Log.Err(r.Summary); }
                BeginInvoke((MethodInvoker)delegate { Finish(what, r); });
            });
            // Marked as a background thread, so it doesn't keep the process alive once
            // Application.Run returns; it runs in a single-threaded apartment.
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        private void ShowStep(StepEvent ev)
        {
            // Events with an index outside the step list are dropped.
            if (ev.Index < 0 || ev.Index >= _steps.Items.Count) return;
            ListViewItem item = _steps.Items[ev.Index];
            item.SubItems[1].Text = StateText(ev.State);
            item.SubItems[2].Text = ev.Message ?? "";
            item.ForeColor = ev.State == StepState.Failed ? Color.Firebrick : ev.State == StepState.Skipped ? Color.DimGray : SystemColors.WindowText;
            item.EnsureVisible();
            // Percent is clamped to the bar's 0–100 range: 120 shows as 100, and -5 shows as 0.
            _progress.Value = Math.Max(0, Math.Min(100, ev.Percent));
        }

        private static string StateText(StepState s)
        {
            switch (s)
            {
                case StepState.Running: return "进行中";
                case StepState.Done: return "完成";
                case StepState.Failed: return "失败";
                case StepState.Skipped: return "跳过";
                default: return "等待";
            }
        }

        private void Finish(string what, InstallResult r)
        {
            // _busy is cleared before ReloadEnv, so the uninstall button can be enabled again.
            _busy = false;
            _btnInstall.Enabled = true;
            _options.Enabled = true;
            _btnClose.Text = "关闭";
            _btnClose.Enabled = true;
            // The bar is forced full only on success; a failed job keeps the last reported
            // percent.
            if (r.Success) _progress.Value = 100;
            ReloadEnv();
            string head = r.Success ? what + "完成。" : what + "未完成。";
            // A warning icon appears on failure, and also on success when Problems is above zero;
            // the message always ends with the log path.
            MessageBox.Show(this, head + (string.IsNullOrEmpty(r.Summary) ? "" : "\r\n\r\n" + r.Summary) + "\r\n\r\n日志：" + Ctx.LogPath,
                what, MessageBoxButtons.OK, r.Success && r.Problems == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
    }
}
