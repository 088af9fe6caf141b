/*
 * Downloads a missing runtime installer, checks that the file really is a signed executable,
 * offers to run it, and asks the wizard to re-detect the environment after the installer exits.
 * Start either reuses an earlier valid download or runs a WebClient asynchronously, and Ui pushes
 * its progress and completion callbacks back onto the button's UI thread. A completed download
 * goes through LooksLikeInstaller, then AfterDownload, then RunInstaller. When the next-package
 * arguments are set, RunInstaller calls Start again for that package once the first installer
 * closes. The button is the only shared state: its Enabled flag blocks a second download, its Text
 * carries progress and status, and the saved caption is restored on failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GBTHelper.Setup
{
    /// <summary>
    /// 在安装向导里直接下载缺失的运行依赖。
    ///
    /// 流程：下载 → 核对是真文件 → 交给官方安装包执行 → 装完重新自检。
    /// </summary>
    internal static class Downloader
    {
        /// <summary>
        /// url and fileName choose what is fetched and where it is saved, what is the display name
        /// used in messages, and pageUrl is the browser fallback offered on failure (null or empty
        /// suppresses that offer). The three next parameters describe a follow-up package that is
        /// offered only after the first installer exits.
        /// </summary>
        public static void Start(Form owner, Button btn, string url, string fileName, string what, string pageUrl,
                                 string nextUrl = null, string nextFile = null, string nextWhat = null)
        {
            // A disabled button means a download for it is already running, because it is disabled
            // below for the whole transfer, so repeated clicks are ignored here.
            if (btn == null || string.IsNullOrEmpty(url) || !btn.Enabled) return;

            // The OR adds TLS 1.2 to the process-wide protocol set without removing what was
            // already enabled; a failure is ignored and the download is still tried with the
            // defaults.
            try { System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12; }
            catch { }

            // DownloadDir catches its own exceptions, so only creating the folder or combining the
            // path can fail here.
            var dir = DownloadDir();
            string path;
            try
            {
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, "无法创建下载目录：" + ex.Message, "下载", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Captured before the text is overwritten with percentages, so every failure path can
            // put the original label back.
            var caption = btn.Text;

            // 同一份文件已经下好过：直接问要不要装，省得用户重新等几分钟
            if (File.Exists(path) && LooksLikeInstaller(path)
                && MessageBox.Show(owner,
                    what + " 之前已经下载过：\r\n" + path + "\r\n（" + SizeText(path) + "）\r\n\r\n直接用这份安装吗？\r\n选「否」会重新下载一遍。",
                    "已经下载过", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Reuse skips the transfer entirely; if the user answers No, control falls through
                // and the new download overwrites the same path.
                AfterDownload(owner, btn, caption, path, what, pageUrl, nextUrl, nextFile, nextWhat);
                return;
            }

            // Re-enabled either in the completion handler or in the catch below if the download
            // cannot start.
            btn.Enabled = false;
            btn.Text = "0%";

            // This instance is disposed inside its own completion handler, so nothing else holds
            // on to it.
            var wc = new System.Net.WebClient();
            try { wc.Headers.Add("User-Agent", "GBTHelper-Setup"); } catch { }

            // Progress can be reported off the UI thread, so the label update is routed through
            // Ui.
            wc.DownloadProgressChanged += delegate(object s, System.Net.DownloadProgressChangedEventArgs e)
            {
                Ui(btn, delegate { btn.Text = e.ProgressPercentage + "%"; });
            };
            wc.DownloadFileCompleted += delegate(object s, AsyncCompletedEventArgs e)
            {
                try { wc.Dispose(); }
                catch { }

                Ui(btn, delegate
                {
                    btn.Enabled = true;

                    if (e.Error != null || e.Cancelled)
                    {
                        // 未完成的半截文件留着会让下次误判为「已经下载过」
                        btn.Text = caption;
                        TryDelete(path);
                        // Cancelled is tested first because Error need not be set on a cancelled
                        // transfer.
                        var why = e.Cancelled ? "已取消" : e.Error.Message;
                        var ask = what + " 下载失败：" + why + "\r\n\r\n文件较大或网络受限（老系统常见 TLS 版本过低）时，用浏览器往往能下。\r\n\r\n现在用浏览器打开官方下载页？";
                        // With an empty pageUrl the failure only restores the caption with no
                        // dialog, which is how the chained follow-up download behaves, since
                        // RunInstaller starts it with a null pageUrl.
                        if (!string.IsNullOrEmpty(pageUrl) && MessageBox.Show(owner, ask, "下载失败",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            try { Process.Start(pageUrl); }
                            catch { }
                        }
                        return;
                    }

                    // 下得下来不等于下得对：劫持弹窗会把登录页存成 .exe，直接运行就装到系统里了
                    string junk;
                    // junk receives the reason of the first check that failed, and that reason is
                    // shown to the user.
                    if (!LooksLikeInstaller(path, out junk))
                    {
                        btn.Text = caption;
                        TryDelete(path);
                        var ask = what + " 下载到的文件不能用：" + junk
                                + "\r\n\r\n通常是安全软件拦截、网络代理插了错误页，或下载被截断。\r\n已删除这份文件。\r\n\r\n现在用浏览器打开官方下载页重下？";
                        if (!string.IsNullOrEmpty(pageUrl) && MessageBox.Show(owner, ask, "下载的文件有问题",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            try { Process.Start(pageUrl); }
                            catch { }
                        }
                        return;
                    }

                    AfterDownload(owner, btn, caption, path, what, pageUrl, nextUrl, nextFile, nextWhat);
                });
            };

            // DownloadFileAsync returns at once; a malformed url makes new Uri throw here before
            // any handler is wired to run, so the button is restored locally.
            try { wc.DownloadFileAsync(new Uri(url), path); }
            catch (Exception ex)
            {
                btn.Enabled = true;
                btn.Text = caption;
                MessageBox.Show(owner, "无法开始下载：" + ex.Message, "下载", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Yes launches the installer. No opens Explorer with the file selected. Cancel does
        /// nothing further. Both non-install answers leave the button enabled and labelled as
        /// downloaded, so a later click reaches the reuse prompt in Start.
        /// </summary>
        private static void AfterDownload(Form owner, Button btn, string caption, string path, string what,
                                          string pageUrl, string nextUrl, string nextFile, string nextWhat)
        {
            btn.Enabled = true;

            string question;
            // The wording changes when a follow-up package exists, warning that the follow-up has
            // to go on after the main package.
            if (string.IsNullOrEmpty(nextUrl))
            {
                question = "现在就启动安装吗？（会弹用户账户控制，请点「是」）\r\n装完点「完成」回到本窗口，刚才那几行状态会自动重新检测。";
            }
            else
            {
                question = "现在就启动安装吗？（会弹用户账户控制，请点「是」）\r\n装完之后这里会再问你要不要追加" + (nextWhat ?? "语言包") + "，它必须装在主包之后。";
            }

            var go = MessageBox.Show(owner,
                what + " 已下载（" + SizeText(path) + "）：\r\n" + path + "\r\n\r\n" + question
                + "\r\n\r\n选「否」= 打开所在文件夹自己双击；选「取消」= 稍后再说。",
                "下载完成", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);

            if (go == DialogResult.Cancel)
            {
                btn.Text = "已下载";
                return;
            }
            if (go == DialogResult.No)
            {
                btn.Text = "已下载";
                Reveal(path);
                return;
            }

            btn.Text = "安装中…";
            RunInstaller(owner, btn, caption, path, what, nextUrl, nextFile, nextWhat);
        }

        private static void RunInstaller(Form owner, Button btn, string caption, string path, string what,
                                         string nextUrl, string nextFile, string nextWhat)
        {
            Process p;
            try
            {
                // Shell execute lets the OS raise the elevation prompt that the previous dialog
                // warned about; the working directory falls back to the download folder if the
                // path has no directory part.
                var psi = new ProcessStartInfo(path)
                {
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(path) ?? DownloadDir(),
                };
                p = Process.Start(psi);
            }
            catch (Exception ex)
            {
                btn.Text = caption;
                MessageBox.Show(owner, "无法启动安装程序：" + ex.Message + "\r\n\r\n请手动双击运行：\r\n" + path,
                    "启动安装程序", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // With shell execute, Process.Start can return null when no new process is started;
            // there is then nothing to wait for, so the button simply shows the file as
            // downloaded.
            if (p == null) { btn.Text = "已下载"; return; }

            // Without this flag Exited is never raised, so no re-detection or follow-up would
            // happen.
            p.EnableRaisingEvents = true;
            p.Exited += delegate
            {
                // 等一下再刷新：装完立刻读，读出来的还是旧值
                System.Threading.Thread.Sleep(4000);
                // Exited is raised on a thread-pool thread, so the wait above does not freeze the
                // form; the UI work is marshalled back through Ui.
                Ui(btn, delegate
                {
                    btn.Enabled = true;
                    btn.Text = caption;
                    ReloadEnvOf(owner);

                    // 有后续（语言包）时，问一遍用户要不要接着装
                    if (!string.IsNullOrEmpty(nextUrl))
                    {
                        var more = what + " 的安装窗口已经关掉了。\r\n\r\n还要装"
                                 + (nextWhat ?? "语言包") + "吗？（约 5.5 MB）\r\n"
                                 + "它只把 .NET 自己的提示信息变成中文，不影响插件能否使用；\r\n如果你刚才装的是中文系统自带的版本，不装也完全没问题。";
                        if (MessageBox.Show(owner, more, "还需要语言包吗",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // Chains the follow-up with a null pageUrl and no further package, so
                            // the chain is at most two installers deep; the button was re-enabled
                            // just above, so the guard in Start lets it through.
                            Start(owner, btn, nextUrl, nextFile, nextWhat ?? "语言包", null);
                        }
                    }
                });
            };
        }

        /// <summary>
        /// Only a WizardForm owner can re-detect; any other owner does nothing, and an exception
        /// from the reload is swallowed.
        /// </summary>
        private static void ReloadEnvOf(Form owner)
        {
            var wiz = owner as WizardForm;
            if (wiz != null) { try { wiz.ReloadEnv(); } catch { } }
        }

        /// <summary>
        /// Uses the Downloads folder under the user profile if it exists, otherwise the desktop;
        /// any exception falls back to the temp path.
        /// </summary>
        public static string DownloadDir()
        {
            try
            {
                var p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                if (Directory.Exists(p)) return p;
                return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            catch { return Path.GetTempPath(); }
        }

        public static void Reveal(string path)
        {
            // The path is quoted after /select, so paths with spaces still select the right file.
            try { Process.Start("explorer.exe", "/select,\"" + path + "\""); }
            catch { }
        }

        public static bool LooksLikeInstaller(string path)
        {
            string why;
            return LooksLikeInstaller(path, out why);
        }

        /// <summary>
        /// 只看文件存在是不够的：连不上下载地址时，劫持页常把登录页/广告页存成可执行文件扩展名。
        /// 这里依次核对体积、文件头 MZ、数字签名能否链到系统信任的根证书，以及签名者是否为微软。
        /// </summary>
        public static bool LooksLikeInstaller(string path, out string why)
        {
            // Checks run from cheapest to costliest: existence, size, header, certificate
            // extraction, chain trust, WinVerifyTrust, then signer name. The first check that
            // fails sets why and returns false, why stays null only on success, and any unexpected
            // exception becomes false with its message.
            why = null;
            try
            {
                var fi = new FileInfo(path);
                if (!fi.Exists) { why = "文件不存在"; return false; }
                // For example, a 600 KB error page is 614400 bytes, which is below 1048576, so it
                // is rejected here before the file is even opened.
                if (fi.Length < 1024 * 1024) { why = "只有 " + SizeText(path) + "，正常安装包远大于此，多半没下完"; return false; }

                using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var b0 = s.ReadByte();
                    var b1 = s.ReadByte();
                    // Both bytes are compared as char codes; ReadByte would give -1 on a short
                    // file, but the size check above already rules that out.
                    if (b0 != 'M' || b1 != 'Z') { why = "文件头不是可执行程序（MZ），更像是网页或压缩包"; return false; }
                }

                System.Security.Cryptography.X509Certificates.X509Certificate2 cert;
                try
                {
                    // CreateFromSignedFile pulls the Authenticode signer certificate and throws
                    // for an unsigned file, which lands in the catch below.
                    cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                        System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(path));
                }
                catch
                {
                    why = "文件没有可读取的数字签名";
                    return false;
                }

                var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                // 签名带时间戳，签名证书过期不影响；吊销列表取不到时也不拦
                chain.ChainPolicy.VerificationFlags =
                    System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreNotTimeValid
                    | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreEndRevocationUnknown
                    | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                    | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreRootRevocationUnknown
                    | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
                // Build checks the chain against the machine's trusted roots, with the flags above
                // relaxing the expiry and unknown-revocation cases.
                if (!chain.Build(cert))
                {
                    why = "数字签名证书不受系统信任";
                    return false;
                }

                // The file contents must still match the signature.
                if (!SignatureIntact(path))
                {
                    why = "数字签名与文件内容不符";
                    return false;
                }

                var subject = cert.Subject ?? "";
                // SimpleName taken from the subject (false means not the issuer) is compared
                // ordinally, so a name that differs only in case still fails; the full subject is
                // used only in the message.
                var signer = cert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) ?? "";
                // The signer's common name must be exactly Microsoft Corporation.
                if (!string.Equals(signer, "Microsoft Corporation", StringComparison.Ordinal))
                {
                    why = "数字签名者是「" + subject + "」，不是微软";
                    return false;
                }

                return true;
            }
            catch (Exception ex) { why = ex.Message; return false; }
        }

        private static string SizeText(string path)
        {
            try
            {
                var n = new FileInfo(path).Length;
                // At 1 MiB or above the size shows one decimal, e.g. 5767168 bytes gives 5.5 MB;
                // below that it is truncated to whole KB, e.g. 1536 bytes gives 1 KB.
                if (n >= 1024 * 1024) return ((double)n / (1024 * 1024)).ToString("0.0") + " MB";
                return (n / 1024) + " KB";
            }
            catch { return "大小未知"; }
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch { }
        }

        /// <summary>
        /// The action identifier handed to WinVerifyTrust in SignatureIntact.
        /// </summary>
        private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout so the marshalled bytes match the native structure; cbStruct is filled
        /// with the marshalled size when the struct is built.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid action, [In] ref WinTrustData data);

        /// <summary>
        /// Copies the path and the file-info struct into unmanaged memory, points WinTrustData at
        /// them, and treats a zero return as a signature that verifies against the content. Both
        /// buffers are freed in finally even if the call throws.
        /// </summary>
        private static bool SignatureIntact(string path)
        {
            var pPath = Marshal.StringToHGlobalUni(path);
            var pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = pPath };
                // false because the freshly allocated block holds no earlier structure that would
                // need freeing.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // UI none, no revocation check, file choice, state action ignore.
                var data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = 2,
                    fdwRevocationChecks = 0,
                    dwUnionChoice = 1,
                    pFile = pFile,
                };
                var action = ActionGenericVerifyV2;
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(pPath);
            }
        }

        /// <summary>
        /// Null or disposed controls are skipped, so callbacks that arrive after the window closes
        /// do nothing. Off-thread calls are queued with BeginInvoke and not awaited, on-thread
        /// calls run inline, and exceptions are swallowed.
        /// </summary>
        private static void Ui(Control c, MethodInvoker action)
        {
            if (c == null || c.IsDisposed) return;
            try
            {
                if (c.InvokeRequired) c.BeginInvoke(action);
                else action();
            }
            catch { }
        }
    }
}
