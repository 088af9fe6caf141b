/*
 * Runs the setup program for a Word and WPS add-in. It probes the machine, unpacks an embedded ZIP
 * into the install folder and checks every file by SHA-256. It then writes the Office add-in, VSTO
 * trust, Word resiliency and uninstall registry entries, and on uninstall it removes them again
 * together with the files, templates and logs. Install and Uninstall each run a fixed list of
 * steps, reporting every step through a StepEvent callback whose Index selects a title from
 * InstallSteps or UninstallSteps and whose Percent is derived from that index, while also writing
 * to Log. Probe fills the EnvReport that Install uses to stop early or to collect warnings, and
 * SelfTest reuses Probe and ReleasePayload to write a diagnostic text file without installing
 * anything. The class holds no mutable fields; steps share only the registry, the file system and
 * Ctx values such as PayloadFiles, OfficeVersions and UserDataRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace GBTHelper.Setup
{
    /// <summary>
    /// 安装 / 卸载 / 环境探测 / 自测的实现。
    /// 每一步都「先打印、再做、再打印结果」，失败就说明为什么。
    /// </summary>
    internal static class Engine
    {
        /// <summary>
        /// Download pages shown to the user in log lines and warning text when a prerequisite is
        /// missing.
        /// </summary>
        public const string UrlNetFx48 = "https://dotnet.microsoft.com/download/dotnet-framework/net48";
        public const string UrlVsto = "https://www.microsoft.com/download/details.aspx?id=105522";
        public const string UrlWps = "https://www.wps.cn/product/wpsdownload";

        // .NET Framework 4.8 安装包
        public const string UrlNetFx48File = "https://go.microsoft.com/fwlink/?LinkId=2088631";
        public const string FileNetFx48 = "NDP48-x86-x64-AllOS-ENU.exe";
        // .NET 4.8 中文语言包
        public const string UrlNetFx48Chs = "https://download.visualstudio.microsoft.com/download/pr/7afca223-55d2-470a-8edc-6a1739ae3252/00751a26db33223ca3f9a8b20a7be95c/ndp48-x86-x64-allos-chs.exe";
        public const string FileNetFx48Chs = "ndp48-x86-x64-allos-chs.exe";

        // VSTO 运行时再分发包
        public const string UrlVstoFile = "https://download.microsoft.com/download/7/A/F/7AFA5695-2B52-44AA-9A2D-FC431C231EDC/vstor_redist.exe";
        public const string FileVsto = "vstor_redist.exe";

        /// <summary>
        /// Sources for the VSTO redistributable. InstallVstoRuntime tries them in this order and
        /// stops at the first one that yields a file of at least 20 MiB.
        /// </summary>
        private static readonly string[] VstoUrls = new[]
        {
            "https://download.microsoft.com/download/7/A/F/7AFA5695-2B52-44AA-9A2D-FC431C231EDC/vstor_redist.exe",
            "https://go.microsoft.com/fwlink/?LinkId=140384",
        };

        /// <summary>
        /// Win32 flag for MoveFileEx. Combined with a null new name it registers the existing file
        /// for deletion at the next restart, which CleanUpdateCache uses for files it cannot delete
        /// now.
        /// </summary>
        internal const int MoveFileDelayUntilReboot = 4;

        /// <summary>
        /// SetLastError keeps the Win32 error available through Marshal.GetLastWin32Error. The call
        /// returns false when the move or deletion could not be registered.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool MoveFileEx(string existingFileName, string newFileName, int flags);

        /// <summary>当前系统界面语言是否为简体中文</summary>
        public static bool IsChineseSimplified
        {
            get
            {
                try
                {
                    // Matches culture names by prefix or exact value: "zh-CN" and "zh-Hans-CN"
                    // count as Simplified Chinese, while "zh-TW" and "zh-Hant-HK" do not. Any
                    // exception while reading the culture yields false.
                    string c = CultureInfo.InstalledUICulture.Name;
                    return c.StartsWith("zh-CN", StringComparison.OrdinalIgnoreCase) ||
                           c.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase) ||
                           c.Equals("zh", StringComparison.OrdinalIgnoreCase);
                }
                catch { return false; }
            }
        }

        // ==================================================================== 步骤定义

        public static readonly string[] InstallSteps = new[]
        {
            "检查运行环境",
            "释放程序文件",
            "校验文件完整性",
            "注册 Word / WPS 加载项",
            "写入 VSTO 信任条目",
            "清理旧版与故障记录",
            "自动启用加载项",
            "安装结果自检",
        };

        /// <summary>
        /// The say helpers in Install and Uninstall look up titles by step index, and so does
        /// DownloadWithProgress, which uses InstallSteps. Install reports steps 0 to 7 and
        /// Uninstall reports steps 0 to 4, so both arrays must keep this order and count. Removing
        /// an entry would make a later index throw.
        /// </summary>
        public static readonly string[] UninstallSteps = new[]
        {
            "删除加载项注册",
            "删除 VSTO 信任条目",
            "清理故障记录与白名单",
            "删除程序文件",
            "删除卸载项",
        };

        // ==================================================================== 环境探测

        public static EnvReport Probe(string installDir)
        {
            // The registry and file helpers below catch their own errors and fall back to 0, null
            // or false, so an unreadable key reads the same as "not installed".
            var r = new EnvReport();
            r.InstallDir = installDir;

            ReadOs(ref r);

            // .NET Framework 4.x 的 Release 号在 HKLM\...\NET Framework Setup\NDP\v4\Full
            r.NetFxRelease = ReadNetFxRelease();
            // Release thresholds are checked from the highest down. For example, 528040 gives the
            // 4.8 text with NetFxOk true, 461808 gives the 4.7.2 text with NetFxOk false, and 0
            // (key or value missing) gives the not-detected text.
            if (r.NetFxRelease >= 533320) { r.NetFxOk = true; r.NetFxText = ".NET Framework 4.8.1（Release " + r.NetFxRelease + "）"; }
            else if (r.NetFxRelease >= 528040) { r.NetFxOk = true; r.NetFxText = ".NET Framework 4.8（Release " + r.NetFxRelease + "）"; }
            else if (r.NetFxRelease >= 461808) { r.NetFxOk = false; r.NetFxText = ".NET Framework 4.7.2（Release " + r.NetFxRelease + "），低于 4.8"; }
            else if (r.NetFxRelease > 0) { r.NetFxOk = false; r.NetFxText = "已安装 .NET Framework 4.x（Release " + r.NetFxRelease + "），低于 4.8"; }
            else { r.NetFxOk = false; r.NetFxText = "未检测到 .NET Framework 4.x"; }

            r.NewerDotnet = ReadModernDotnet();
            r.VstoOk = HasVstoRuntime();
            r.OfficeText = ReadOfficeText();
            // WPS counts as present when its per-user settings key exists. This flag later decides
            // whether Install writes the WPS whitelist value and which host message is logged.
            r.WpsOk = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\WPS") != null;
            // Install uses this flag to warn that Word must be restarted and to skip starting Word
            // in step 6.
            r.WordRunning = WordProbe.VisibleRunning();
            // The version is read from the DLL in whichever folder FindInstalledDir resolves,
            // which may not be InstallDir itself.
            r.InstalledVersion = ReadInstalledVersion(r.InstallDir);
            // The probe runs in the nearest existing ancestor, so a target folder that does not
            // exist yet is judged by its parent.
            r.TargetWritable = TestDirWritable(r.InstallDir);
            return r;
        }

        private static void ReadOs(ref EnvReport r)
        {
            Version v = Environment.OSVersion.Version;
            r.OsMajor = v.Major; r.OsMinor = v.Minor; r.OsBuild = v.Build;

            string name;
            // Windows 10 and 11 share major version 10, so build 22000 and above is named Windows
            // 11. For example, 10.0.22631 gives "Windows 11" and 10.0.19045 gives "Windows 10".
            if (v.Major == 10) name = v.Build >= 22000 ? "Windows 11" : "Windows 10";
            else if (v.Major == 6 && v.Minor == 3) name = "Windows 8.1";
            else if (v.Major == 6 && v.Minor == 2) name = "Windows 8";
            else if (v.Major == 6 && v.Minor == 1) name = v.Build >= 7601 ? "Windows 7 SP1" : "Windows 7（未安装 SP1）";
            else if (v.Major == 6 && v.Minor == 0) name = "Windows Vista";
            else if (v.Major == 5 && v.Minor == 1) name = "Windows XP";
            else if (v.Major == 5 && v.Minor == 2) name = "Windows XP x64 / Server 2003";
            else if (v.Major == 5 && v.Minor == 0) name = "Windows 2000";
            else name = "Windows " + v.Major + "." + v.Minor;
            // Produces text such as "Windows 10（10.0.19045，64 位）". Install logs it and puts it in
            // the failure summary.
            r.OsText = name + "（" + v.Major + "." + v.Minor + "." + v.Build + "，"
                + (Environment.Is64BitOperatingSystem ? "64 位" : "32 位") + "）";

            // .NET Framework 4.8 与 VSTO 4.0 都要求「不低于 Windows 7 SP1」
            bool supported = v.Major > 6 || (v.Major == 6 && v.Minor >= 2)
                             || (v.Major == 6 && v.Minor == 1 && v.Build >= 7601);
            // Supported means version 6.2 or later, or 6.1 with build 7601 or higher. For example,
            // 6.1.7600 falls through to the Service Pack 1 message, 6.0 to the Vista message, and
            // any major version below 6 to the XP / 2003 message.
            if (supported) { r.OsSupported = true; return; }

            if (v.Major == 6 && v.Minor == 1)
            {
                r.OsSupported = false;
                r.OsProblem = "Windows 7 需先安装 Service Pack 1（控制面板 → Windows Update）";
            }
            else if (v.Major == 6)
            {
                r.OsSupported = false;
                r.OsProblem = "不支持 Windows Vista：.NET 4.8 要求 Windows 7 SP1 及以上";
            }
            else
            {
                r.OsSupported = false;
                r.OsProblem = "不支持 Windows XP / 2003：微软从未为 XP 提供 .NET 4.x，加载项无法运行";
            }
        }

        /// <summary>同时按 64 位与 32 位视图读取 HKLM（32 位进程会被重定向）。</summary>
        private static bool TryReadHklm(string subKey, Func<RegistryKey, bool> read)
        {
            // The 64-bit view is tried first. The first view whose key opens and whose callback
            // returns true wins, so the 32-bit view is read only when the 64-bit one has no usable
            // data.
            var views = new[] { RegistryView.Registry64, RegistryView.Registry32 };
            for (int i = 0; i < views.Length; i++)
            {
                try
                {
                    // An exception in one view is swallowed so the other view is still tried. The
                    // method returns false only when neither view succeeds.
                    using (RegistryKey b = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, views[i]))
                    using (RegistryKey k = b.OpenSubKey(subKey))
                        if (k != null && read(k)) return true;
                }
                catch { /* 该视图没有 */ }
            }
            return false;
        }

        private static int ReadNetFxRelease()
        {
            int found = 0;
            // The callback returns true only when Release converts to an int. A missing or
            // non-numeric value in the 64-bit view therefore lets the 32-bit view be tried, and
            // found ends up holding the first view's usable value.
            TryReadHklm(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", k =>
            {
                object o = k.GetValue("Release");
                if (o == null) return false;
                try { found = Math.Max(found, Convert.ToInt32(o)); } catch { return false; }
                return true;
            });
            return found;
        }

        private static string ReadModernDotnet()
        {
            string best = null;
            Version bestV = null;
            // Scans both the 64-bit and 32-bit shared-runtime lists. Subkey names are runtime
            // versions parsed with Version.TryParse, so a name such as "8.0.0-preview" fails to
            // parse and is ignored. The highest parsed version is kept and its original name is
            // returned; the result is null when none parse.
            foreach (string arch in new[] { "x64", "WOW6432Node\\x86" })
            {
                try
                {
                    string p = @"SOFTWARE\dotnet\Setup\InstalledVersions\" + arch + @"\sharedfx\Microsoft.NETCore.App";
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey(p))
                    {
                        if (k == null) continue;
                        foreach (string s in k.GetSubKeyNames())
                        {
                            Version v;
                            if (Version.TryParse(s, out v) && (bestV == null || v > bestV)) { bestV = v; best = s; }
                        }
                    }
                }
                catch { }
            }
            return best;
        }

        public static bool HasVstoRuntime()
        {
            // The mere existence of the v4R key counts as an installed runtime; no value inside it
            // is read.
            return TryReadHklm(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R", k => true);
        }

        /// <summary>按 Office 版本扫描 Word 目录，返回 "Word 16.0（x64）" 这样的描述。</summary>
        private static string ReadOfficeText()
        {
            // The Platform text comes from the first root that has a ClickToRun configuration key.
            // It stays null when neither root has one, and the description then carries no bitness
            // suffix.
            string c2r = null;
            string wordVer = null;
            foreach (string root in new[] { @"SOFTWARE\Microsoft\Office", @"SOFTWARE\WOW6432Node\Microsoft\Office" })
            {
                try
                {
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey(root))
                    {
                        if (k == null) continue;
                        using (RegistryKey cfg = k.OpenSubKey(@"ClickToRun\Configuration"))
                            if (cfg != null && c2r == null) c2r = cfg.GetValue("Platform") as string;

                        // The order of Ctx.OfficeVersions decides which version is reported when
                        // several Word keys exist. The first match in the first root that has one
                        // wins, and the outer loop stops there. For example, a Word key under 16.0
                        // with Platform "x64" gives "Word 16.0（x64）".
                        foreach (string ver in Ctx.OfficeVersions)
                            using (RegistryKey w = k.OpenSubKey(ver + @"\Word"))
                                if (w != null) { wordVer = ver; break; }
                        if (wordVer != null) break;
                    }
                }
                catch { }
            }
            // Null means no Word key was found under either root; Install then falls back to the
            // WPS check.
            if (wordVer == null) return null;
            return "Word " + wordVer + (string.IsNullOrEmpty(c2r) ? "" : "（" + c2r + "）");
        }

        // ==================================================================== 已安装版本 / 定位

        /// <summary>返回已安装的版本号（取自程序 DLL 的文件版本），没有则 null。</summary>
        public static string ReadInstalledVersion(string installDir)
        {
            // FindInstalledDir returns only a folder that holds GBTHelper.dll, so null here means
            // no installation was found in any known location.
            string dir = FindInstalledDir(installDir);
            if (string.IsNullOrEmpty(dir)) return null;
            try
            {
                string dll = Path.Combine(dir, "GBTHelper.dll");
                if (File.Exists(dll))
                {
                    // An empty FileVersion is turned into null so callers treat it as "no
                    // installed version". A file that cannot be read ends in the catch and also
                    // returns null.
                    string v = FileVersionInfo.GetVersionInfo(dll).FileVersion;
                    return string.IsNullOrEmpty(v) ? null : v;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 定位当前安装目录。只按「真的装过」来找，不按目录名瞎猜：
        /// 给定值 → 卸载注册表的安装位置 → 加载项注册表里的清单路径 → 默认目录。
        /// </summary>
        public static string FindInstalledDir(string preferred)
        {
            // Candidates are kept in priority order and deduplicated by their full-path string, so
            // a folder reached through several sources is checked once, at its earliest position.
            var seen = new List<string>();
            var candidates = new List<string>();
            Action<string> add = d =>
            {
                if (string.IsNullOrEmpty(d)) return;
                // Paths that GetFullPath rejects are dropped instead of ending the search.
                try { d = Path.GetFullPath(d); } catch { return; }
                if (!seen.Contains(d)) { seen.Add(d); candidates.Add(d); }
            };

            add(preferred);
            // The per-user uninstall entry is checked before the machine-wide one. Both read the
            // InstallLocation that WriteUninstallEntry stores.
            add(ReadRegString(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper", "InstallLocation"));
            add(ReadRegString(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper", "InstallLocation"));
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                string manifest = ReadRegString(root, @"Software\Microsoft\Office\Word\Addins\GBTHelper", "Manifest");
                if (string.IsNullOrEmpty(manifest)) continue;
                try
                {
                    string mp = new Uri(manifest.Split('|')[0]).LocalPath;
                    add(Path.GetDirectoryName(mp));
                }
                catch { }
            }
            add(Ctx.PerUserDir);
            add(Ctx.DefaultProgramDir);

            // The first candidate that actually contains GBTHelper.dll is returned; a folder name
            // alone never qualifies.
            foreach (string c3 in candidates)
            {
                try
                {
                    if (File.Exists(Path.Combine(c3, "GBTHelper.dll")))
                        return c3;
                }
                catch { }
            }
            return null;
        }

        private static string ReadRegString(RegistryKey root, string path, string name)
        {
            try
            {
                // Returns null for a missing key, a missing value, a non-string value or any
                // exception.
                using (RegistryKey k = root.OpenSubKey(path))
                    return k == null ? null : k.GetValue(name) as string;
            }
            catch { return null; }
        }

        public static bool TestDirWritable(string path)
        {
            try
            {
                // Walks up from the target until an existing directory is found. For example, for
                // C:\A\B\C where only C:\A exists, the probe is made in C:\A. A path with no
                // existing ancestor, or an empty path, yields false.
                string p = path;
                while (!string.IsNullOrEmpty(p) && !Directory.Exists(p)) p = Path.GetDirectoryName(p);
                if (string.IsNullOrEmpty(p)) return false;
                // A uniquely named subdirectory is created and then removed. Whether creation
                // succeeds is the test; a failed cleanup does not change the result.
                string probe = Path.Combine(p, ".gbth_" + Guid.NewGuid().ToString("N") + ".tmp");
                Directory.CreateDirectory(probe);
                try { Directory.Delete(probe, true); } catch { }
                return true;
            }
            catch { return false; }
        }

        // ==================================================================== 安装

        /// <param name="report">每一步的进度事件（步骤序号、状态、说明、百分比）</param>
        public static InstallResult Install(InstallOptions o, Action<StepEvent> report, Func<bool> isCancelled)
        {
            // A new result starts with Success false, so every early return below reports failure
            // unless Success is set explicitly.
            var result = new InstallResult();
            int total = InstallSteps.Length;
            string warns = null;
            // Percent counts finished steps plus a fraction of the current one: a Done event adds
            // a whole step, and any other state adds 0.35. With 8 steps, step 3 Running gives 3.35
            // / 8 × 100 = 41.875, rounded to 42, and step 3 Done gives 50. The result is capped at
            // 100.
            Action<int, StepState, string> say = (idx, state, msg) =>
            {
                if (report == null) return;
                report(new StepEvent
                {
                    Index = idx,
                    Title = InstallSteps[idx],
                    State = state,
                    Message = msg,
                    Percent = Math.Min(100, (int)Math.Round((idx + (state == StepState.Done ? 1.0 : 0.35)) / total * 100.0)),
                });
            };

            // Log.Prepare runs before the first log line in both Install and Uninstall.
            Log.Prepare();
            Log.Head("开始安装");
            Log.Info("目标目录：" + o.InstallDir);
            Log.Info("安装范围：" + (o.PerUser ? "仅当前用户" : "本机所有用户"));
            Log.Info("安装包版本：" + Ctx.Version);

            // ---------------------------------------------------------------- 0 环境检查
            say(0, StepState.Running, "正在检查运行环境…");
            // Only an unsupported OS or an unwritable target stops the install at this step.
            // Missing .NET, a missing VSTO runtime or a missing Word/WPS host only add a reminder
            // to warns.
            EnvReport env = Probe(o.InstallDir);
            if (!env.OsSupported)
            {
                Log.Err(env.OsText + " —— " + env.OsProblem);
                say(0, StepState.Failed, env.OsProblem);
                result.Summary = "当前系统不受支持：" + env.OsText + "\r\n" + env.OsProblem
                                + "\r\n\r\n本加载项需要 Windows 7 SP1 / 8 / 8.1 / 10 / 11。";
                return result;
            }
            Log.Ok("操作系统：" + env.OsText);

            // .NET Framework 4.8：缺失时提示，并按「按你的选择继续安装」处理
            if (env.NetFxOk)
            {
                Log.Ok(env.NetFxText);
            }
            else
            {
                Log.Warn(env.NetFxText + " —— 加载项暂时无法运行，仍继续安装。");
                Log.Info("补装地址：" + UrlNetFx48);
                // warns collects user-facing reminders, joined by CRLF. No matter how many there
                // are, together they add exactly one problem to the final result.
                say(0, StepState.Done, "缺少 .NET Framework 4.8（按你的选择继续安装）");
                warns = "提醒：本机缺少 .NET Framework 4.8，加载项文件已放好但暂时无法运行；"
                      + "装好 4.8 后不用重装，重新打开 Word 即可。";
            }

            // VSTO 运行时：允许联网时先自动补装，否则只提示
            if (env.VstoOk)
            {
                Log.Ok("Microsoft Visual Studio Tools for Office Runtime（VSTO 4.0）已安装");
            }
            else
            {
                Log.Warn("未检测到 VSTO 运行时 —— 加载项必须靠它才能被 Word 加载。");
                if (o.AutoDownloadRuntime)
                {
                    // The runtime is fetched only when the options allow downloading. On success
                    // env.VstoOk is set, so the missing-runtime warning below is skipped and the
                    // step-0 message reports VSTO as ready.
                    if (InstallVstoRuntime(report, 0, isCancelled))
                    {
                        Log.Ok("VSTO 运行时已自动安装完成");
                        env.VstoOk = true;
                    }
                }
                else
                {
                    Log.Info("已按你的选择跳过联网安装。");
                }
                if (!env.VstoOk)
                {
                    Log.Warn("VSTO 运行时缺失 —— 装好后功能区不会出现，仍继续安装。");
                    Log.Info("手动安装地址：" + UrlVsto);
                    say(0, StepState.Done, "缺少 VSTO 运行时（按你的选择继续安装）");
                    string vw = "提醒：本机缺少 VSTO 4.0 运行时（vstor_redist.exe），Word 里不会出现功能区；"
                              + "装好它后不用重装，重新打开 Word 即可。下载：" + UrlVsto;
                    warns = warns == null ? vw : warns + "\r\n" + vw;
                }
            }

            if (env.OfficeText != null)
                Log.Ok("Office：" + env.OfficeText);
            else if (env.WpsOk)
                Log.Ok("检测到 WPS（未检测到 Microsoft Office）");
            else
            {
                Log.Warn("既没检测到 Microsoft Office，也没检测到 WPS。仍会安装，但装完不会出现在任何功能区。");
                string w = "提醒：本机没有 Microsoft Word / WPS，加载项已放好但没有宿主可以显示；"
                         + "装好其中任意一个后重新打开即可。";
                warns = warns == null ? w : warns + "\r\n" + w;
            }

            if (env.TargetWritable)
            {
                Log.Ok("安装目录可写：" + o.InstallDir);
            }
            else
            {
                Log.Err("无法写入 " + o.InstallDir);
                Log.Info(o.PerUser ? "请检查磁盘权限或杀毒软件拦截。" : "Program Files 需要管理员权限：请重新以管理员身份运行本安装程序，或改选「仅为我安装」。");
                say(0, StepState.Failed, "安装目录不可写");
                result.Summary = "无法写入安装目录：" + o.InstallDir + "\n请以管理员身份运行，或改选「仅为我安装」。";
                return result;
            }
            if (env.WordRunning)
                Log.Warn("检测到 Word 正在运行；安装可继续，但要让新版本生效，装完必须完全退出 Word 再重开。");
            say(0, StepState.Done, env.NetFxText + "；" + (env.VstoOk ? "VSTO 就绪" : "VSTO 缺失"));
            // isCancelled is called without a null check, so callers must pass a delegate.
            // Cancellation is honoured only between steps, and Cancelled leaves everything the
            // earlier steps wrote in place.
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 1 释放文件
            say(1, StepState.Running, "正在释放程序文件…");
            // Returns the hashes computed while the bytes were written. Null means the payload was
            // missing, incomplete or could not be written, and the reason has already been logged.
            Dictionary<string, string> hashes = ReleasePayload(o.InstallDir);
            if (hashes == null)
            {
                say(1, StepState.Failed, "程序文件释放失败");
                result.Summary = "程序文件释放失败，请查看详情日志。";
                return result;
            }
            say(1, StepState.Done, "已复制 " + Ctx.PayloadFiles.Length + " 个文件到 " + o.InstallDir);
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 2 校验
            say(2, StepState.Running, "正在校验文件完整性…");
            var bad = new List<string>();
            // Each file is read back from disk and compared with the hash taken during extraction,
            // so a file changed or removed after writing is caught. A read error counts as a
            // mismatch and is labelled as such.
            foreach (string name in Ctx.PayloadFiles)
            {
                try
                {
                    string path = Path.Combine(o.InstallDir, name);
                    // The comparison ignores case because ReleasePayload builds uppercase hex.
                    if (!string.Equals(Text.Sha256(path), hashes[name], StringComparison.OrdinalIgnoreCase))
                        bad.Add(name);
                }
                catch { bad.Add(name + "（读取失败）"); }
            }
            if (bad.Count > 0)
            {
                Log.Err("复制后校验不一致：" + string.Join("、", bad.ToArray()));
                Log.Info("多为杀毒软件改写/拦截文件所致，请检查安全软件隔离区后重试。");
                say(2, StepState.Failed, "文件校验不一致");
                result.Summary = "复制后校验不一致：" + string.Join("、", bad.ToArray())
                               + "\n请检查杀毒软件隔离区后重试。";
                return result;
            }
            Log.Ok("文件校验一致（SHA256）");
            say(2, StepState.Done, "SHA256 全部一致");
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 3 注册表
            say(3, StepState.Running, "正在注册加载项…");
            string manifestPath = Path.Combine(o.InstallDir, "GBTHelper.vsto");
            string manifestUri = new Uri(manifestPath).AbsoluteUri;
            string manifestValue = manifestUri + "|vstolocal";
            // Per-user installs register under HKCU and machine-wide installs under HKLM.
            // SelfCheck is given the same hive to read the values back.
            RegistryKey hive = o.PerUser ? Registry.CurrentUser : Registry.LocalMachine;

            try
            {
                using (RegistryKey k = hive.CreateSubKey(@"Software\Microsoft\Office\Word\Addins\GBTHelper"))
                {
                    // CreateSubKey may return null. Turning that into an exception sends it down
                    // the same failure path as an access error.
                    if (k == null) throw new InvalidOperationException(@"无法创建注册表项：Software\Microsoft\Office\Word\Addins\GBTHelper");
                    k.SetValue("FriendlyName", "GB/T 1.1 标准编写助手", RegistryValueKind.String);
                    k.SetValue("Description", "GB/T 1.1 标准编写助手 —— 检查文件是否符合 GB/T 1.1-2020，并提供选段套格式、模板新建与修改意见表导出", RegistryValueKind.String);
                    k.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    k.SetValue("Manifest", manifestValue, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Log.Err("写入加载项注册项失败：" + ex.Message);
                Log.Info("通常是被安全软件拦截，或当前账户无权修改注册表。");
                say(3, StepState.Failed, "写入加载项注册项失败");
                result.Summary = @"写入注册表失败（Software\Microsoft\Office\Word\Addins\GBTHelper）：" + "\r\n" + ex.Message
                               + "\r\n\r\n请以管理员身份运行安装程序后重试。";
                return result;
            }
            Log.Ok(@"已注册加载项：Software\Microsoft\Office\Word\Addins\GBTHelper");
            Log.Info("Manifest = " + manifestValue);

            // The WPS whitelist value always goes to HKCU, whatever the install scope, and a
            // failure only logs a warning.
            if (env.WpsOk)
            {
                try
                {
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Kingsoft\Office\WPS\AddinsWL"))
                        if (k != null) k.SetValue("GBTHelper", "", RegistryValueKind.String);
                    Log.Ok("已写入 WPS 加载项白名单");
                }
                catch (Exception ex) { Log.Warn("写入 WPS 白名单失败：" + ex.Message); }
            }
            else
                Log.Info("未检测到 WPS，跳过 WPS 白名单（装好 WPS 后重跑本安装程序即可）");

            // Failures while writing the uninstall entry are logged inside WriteUninstallEntry and
            // never fail the install.
            if (o.RegisterUninstallEntry)
                WriteUninstallEntry(o);
            say(3, StepState.Done, "LoadBehavior = 3（随 Word 启动自动加载）");
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 4 信任
            say(4, StepState.Running, "正在写入 VSTO 信任条目…");
            // The trust entry needs the manifest's signing public key. Without one the step is
            // marked Skipped and the install continues, and SelfCheck later counts the missing
            // entry as a problem.
            string rsa = Text.ExtractRsaKeyValue(manifestPath);
            if (string.IsNullOrEmpty(rsa))
            {
                Log.Warn("部署清单里没有证书签名，无法写入 VSTO 信任条目。");
                Log.Warn("这份安装包可能不完整，请重新获取官方构建产物。");
                say(4, StepState.Skipped, "清单无签名，跳过信任条目");
            }
            else
            {
                // The key is named by Text.InclusionGuid(). SelfCheck and SelfTest look up the
                // result of the same call, while Uninstall finds entries by their Url instead.
                Guid guid = Text.InclusionGuid();
                string path = @"Software\Microsoft\VSTO\Security\Inclusion\" + guid.ToString("D");
                try
                {
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(path))
                    {
                        if (k == null) throw new InvalidOperationException("无法创建注册表项：" + path);
                        // Url holds the bare manifest URI without the "|vstolocal" suffix.
                        // Uninstall removes every trust entry whose Url contains "GBTHelper.vsto".
                        k.SetValue("Url", manifestUri, RegistryValueKind.String);
                        k.SetValue("PublicKey", rsa, RegistryValueKind.String);
                    }
                    Log.Ok("已写入 VSTO 信任条目：" + path);
                    say(4, StepState.Done, "信任条目已写入");
                }
                catch (Exception ex)
                {
                    Log.Warn("写入 VSTO 信任条目失败：" + ex.Message);
                    Log.Info("首次打开 Word 时可能弹出一次信任提示，点「信任」即可。");
                    say(4, StepState.Skipped, "信任条目未写入（首次打开会提示信任）");
                }
            }
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 5 旧版 / 缓存 / 故障记录
            say(5, StepState.Running, "正在清理旧版与故障记录…");
            // The order is: old install folder, then the template cache, then Word's disabled and
            // crash records, so the add-in is not left disabled by an earlier failure.
            CleanupLegacy(o.InstallDir);
            ClearTemplateCache(o.ClearTemplates);
            ResetWordAddinState();
            say(5, StepState.Done, "LoadBehavior 已复位为 3");
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 6 自动拉起 Word
            say(6, StepState.Running, "正在启用加载项…");
            if (o.AutoStartWord)
            {
                // Word is not started while the user's own Word runs; the add-in then loads the
                // next time Word starts.
                if (env.WordRunning)
                {
                    Log.Info("Word 正在运行，跳过自动启动验证；完全退出 Word 后重新打开即可生效。");
                    say(6, StepState.Skipped, "Word 正在运行，下次启动生效");
                }
                else if (ConnectWordAddin())
                    say(6, StepState.Done, "Word 已加载并连接加载项");
                else
                    say(6, StepState.Done, "已注册（重开 Word 后加载）");
            }
            else
            {
                Log.Info("已按你的选择跳过自动启动验证。");
                say(6, StepState.Skipped, "已跳过");
            }
            if (isCancelled()) return Cancelled(result);

            // ---------------------------------------------------------------- 7 自检
            say(7, StepState.Running, "正在自检…");
            // SelfCheck returns its problem count and fills Summary. The step-0 reminders add one
            // more problem and are placed before the self-check text. For example, two reminders
            // plus one failed check give Problems = 2.
            result.Problems = SelfCheck(o.InstallDir, hive, out result.Summary);
            if (warns != null)
            {
                result.Problems++;
                result.Summary = string.IsNullOrEmpty(result.Summary) ? warns : warns + "\r\n\r\n" + result.Summary;
            }
            if (result.Problems == 0)
            {
                say(7, StepState.Done, "自检全部通过");
                result.Success = true;
            }
            else
            {
                say(7, StepState.Done, "自检有 " + result.Problems + " 项需要处理");
                result.Success = true;   // 文件与注册表已完整写入，问题不阻塞
            }
            CleanUpdateCache();   // 安装包已完全释放，过程中下载的文件不再需要
            Log.Head("安装完成");
            Log.Info("程序目录：" + o.InstallDir);
            Log.Info("加载项日志：" + Path.Combine(Ctx.UserDataRoot, "gbthelper.log"));
            return result;
        }

        /// <summary>
        /// Marks the result as failed and cancelled. It undoes nothing that earlier steps wrote.
        /// </summary>
        private static InstallResult Cancelled(InstallResult r)
        {
            r.Success = false;
            r.Summary = "安装已取消。";
            Log.Warn("用户取消了安装。");
            return r;
        }

        /// <summary>把内嵌的 payload.zip 解压到安装目录，返回「文件名 → 期望 SHA256」。失败返回 null。</summary>
        private static Dictionary<string, string> ReleasePayload(string installDir)
        {
            // Keys compare without regard to case, so lookups by the names in Ctx.PayloadFiles
            // succeed whatever case the caller uses.
            var expected = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // 先整包读进内存再开 ZIP。
                byte[] zipBytes;
                // The resource name must be exactly "payload.zip". A null stream is treated as a
                // damaged package.
                using (Stream src = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
                {
                    if (src == null) { Log.Err("安装包损坏：内部数据（payload.zip）缺失。"); return null; }
                    using (var ms = new MemoryStream())
                    {
                        src.CopyTo(ms);
                        zipBytes = ms.ToArray();
                    }
                }

                Directory.CreateDirectory(installDir);
                // The archive is searched once for each wanted file. Folders inside the ZIP are
                // ignored and the first entry whose file name matches without regard to case is
                // used, so the layout of the archive does not matter.
                using (var zip = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read))
                {
                    foreach (string want in Ctx.PayloadFiles)
                    {
                        ZipArchiveEntry entry = null;
                        foreach (ZipArchiveEntry en in zip.Entries)
                        {
                            // Backslashes are normalised so GetFileName takes the last segment
                            // whichever separator the ZIP used.
                            string enName = en.FullName.Replace('\\', '/');
                            if (string.Equals(Path.GetFileName(enName), want, StringComparison.OrdinalIgnoreCase))
                            {
                                entry = en;
                                break;
                            }
                        }
                        // Every name in Ctx.PayloadFiles must be present. One missing entry aborts
                        // with null and leaves any files already extracted on disk.
                        if (entry == null)
                        {
                            Log.Err("安装包损坏：缺少 " + want);
                            return null;
                        }
                        // FileMode.Create overwrites an existing file, so an upgrade replaces
                        // files in place. A file that cannot be opened for writing throws and ends
                        // in the catch below.
                        string target = Path.Combine(installDir, want);
                        using (Stream s = entry.Open())
                        using (var dst = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var sha = SHA256.Create())
                        {
                            // 流式写入并顺便算哈希
                            var buf = new byte[81920];
                            int n;
                            while ((n = s.Read(buf, 0, buf.Length)) > 0)
                            {
                                // TransformBlock with a null output buffer only feeds the hash.
                                // The empty TransformFinalBlock closes it so that sha.Hash is
                                // available, and each byte then becomes two uppercase hex digits
                                // (0x0A gives "0A"), 64 characters in all.
                                sha.TransformBlock(buf, 0, n, null, 0);
                                dst.Write(buf, 0, n);
                            }
                            sha.TransformFinalBlock(new byte[0], 0, 0);
                            var hex = new StringBuilder();
                            foreach (byte b in sha.Hash) hex.Append(b.ToString("X2"));
                            expected[want] = hex.ToString();
                        }
                        Log.Info("已释放 " + want + "（" + Text.FormatSize(new FileInfo(target).Length) + "）");
                    }
                }

                // 从网上下载的安装包，释放出的文件可能带有「来自网络」的标记（Zone.Identifier），
                // 这里把它解除。
                int unblocked = 0;
                // Counts the files that carried the marker before removal. RemoveZoneIdentifier is
                // still called for every file.
                foreach (string want in Ctx.PayloadFiles)
                {
                    string p = Path.Combine(installDir, want);
                    if (NativeMethods.HasZoneIdentifier(p)) unblocked++;
                    NativeMethods.RemoveZoneIdentifier(p);
                }
                if (unblocked > 0)
                    Log.Ok("已解除 " + unblocked + " 个文件的网络来源锁定（Zone.Identifier）");
                // The hashes are returned only after every wanted file has been written. Any ZIP
                // or I/O error in between returns null instead.
                return expected;
            }
            catch (Exception ex)
            {
                Log.Err("释放程序文件失败：" + ex.Message);
                return null;
            }
        }

        // ==================================================================== 清理更新包

        /// <summary>删除 update 目录里下载到的文件。</summary>
        private static void CleanUpdateCache()
        {
            try
            {
                string dir = Path.Combine(Ctx.UserDataRoot, "update");
                if (!Directory.Exists(dir)) return;

                int removed = 0, deferred = 0;
                foreach (string f in Directory.GetFiles(dir))
                {
                    // A file that cannot be deleted now is registered for deletion at restart. The
                    // two counters only feed the log line.
                    try { File.Delete(f); removed++; }
                    catch
                    {
                        // 被占用的文件登记为重启后删除
                        try { if (MoveFileEx(f, null, MoveFileDelayUntilReboot)) deferred++; }
                        catch { }
                    }
                }
                // The folder itself is removed only when it is empty. A non-recursive delete that
                // fails, for example because a subfolder remains, is ignored.
                try { if (Directory.GetFiles(dir).Length == 0) Directory.Delete(dir); } catch { }

                if (removed > 0 || deferred > 0)
                    Log.Ok(string.Format("已清理下载的安装包与临时文件 {0} 个{1}",
                        removed, deferred > 0 ? "（" + deferred + " 个正在使用，已安排重启后删除）" : ""));
            }
            catch (Exception ex)
            {
                Log.Warn("清理下载缓存失败（不影响使用）：" + ex.Message);
            }
        }

        private static void CleanupLegacy(string installDir)
        {
            string legacy = Ctx.LegacyInstallDir;
            // The old folder is never deleted when it is the folder being installed into. The
            // comparison ignores case.
            if (string.Equals(legacy, installDir, StringComparison.OrdinalIgnoreCase)) return;
            if (!Directory.Exists(legacy)) return;
            try
            {
                Directory.Delete(legacy, true);
                Log.Ok("已清理旧版安装目录：" + legacy);
            }
            catch
            {
                Log.Warn("旧版安装目录未能删除（可能仍被占用）：" + legacy);
            }
        }

        private static void ClearTemplateCache(bool enabled)
        {
            // The ClearTemplates option decides whether the cache is cleared. Only files matching
            // the listed patterns at the top of the templates folder are removed; other files
            // stay.
            if (!enabled)
            {
                Log.Info("已按你的选择保留现有模板缓存。");
                return;
            }
            string dir = Path.Combine(Ctx.UserDataRoot, "templates");
            if (!Directory.Exists(dir))
            {
                Log.Info("尚未释放过模板（首次安装），无需清理");
                return;
            }
            int removed = 0, busy = 0;
            foreach (string pat in new[] { "*.dotx", "~$*", ".sanitize-version", ".template-hashes" })
            {
                string[] fs;
                // A pattern that cannot be enumerated is skipped. Files that fail to delete are
                // counted as busy, which changes the log message.
                try { fs = Directory.GetFiles(dir, pat); } catch { continue; }
                foreach (string f in fs)
                {
                    try { File.Delete(f); removed++; }
                    catch { busy++; }
                }
            }
            if (busy > 0)
            {
                Log.Warn("已清理旧模板 " + removed + " 个，" + busy + " 个正被占用未能删除（通常是 Word 还开着）。");
                Log.Warn("完全退出 Word 后可重新运行本安装程序；或直接打开 Word，加载项会按内容指纹换成新模板。");
            }
            else if (removed > 0)
                Log.Ok("已清空模板缓存（" + removed + " 个文件），下次启动 Word 将从安装包重新释放");
            else
                Log.Info("模板缓存本来就是空的");
        }

        /// <summary>
        /// 清掉 Word 此前因加载项故障写入的「禁用」记录。
        /// Word 会给出故障加载项置 LoadBehavior=2 / DisabledItems；只改回 LoadBehavior 而不清这些记录，
        /// 加载项不会自动复位，重开 Word 依然不加载。这里在清理的同时加上「不自动禁用」白名单。
        /// </summary>
        private static void ResetWordAddinState()
        {
            const string ADDIN = "GBTHelper";
            int cleared = 0;
            foreach (string ver in Ctx.OfficeVersions)
            {
                // Resiliency data is kept per Office version under HKCU, so every version in
                // Ctx.OfficeVersions is visited, including versions whose keys do not exist.
                string resRoot = @"Software\Microsoft\Office\" + ver + @"\Word\Resiliency";

                // 两个键都按「值内容（文本或二进制）含 GBTHelper」来匹配
                foreach (string valueKey in new[] { "DisabledItems", "CrashingAddinList" })
                {
                    string path = resRoot + "\\" + valueKey;
                    try
                    {
                        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(path))
                        {
                            if (k == null) continue;
                            foreach (string vn in k.GetValueNames())
                            {
                                object d = k.GetValue(vn);
                                string hit = "";
                                // Binary values are decoded both as UTF-16 and as ASCII and the
                                // two texts are joined, so the add-in name matches whether it was
                                // stored as wide or narrow characters. Other values are compared
                                // through ToString.
                                byte[] bin = d as byte[];
                                if (bin != null)
                                {
                                    try { hit += Encoding.Unicode.GetString(bin); } catch { }
                                    try { hit += " " + Encoding.ASCII.GetString(bin); } catch { }
                                }
                                else if (d != null)
                                    hit = d.ToString();
                                if (hit.IndexOf(ADDIN, StringComparison.OrdinalIgnoreCase) < 0) continue;
                                // The value is deleted through a second, writable handle.
                                // GetValueNames returned its array up front, so deleting during
                                // the loop does not disturb the iteration.
                                using (RegistryKey wk = Registry.CurrentUser.OpenSubKey(path, true))
                                    if (wk != null) { wk.DeleteValue(vn, false); cleared++; }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("清理 Office " + ver + " 的 " + valueKey + " 失败：" + ex.Message);
                    }
                }

                // 白名单：告诉 Word 这个加载项就算再出故障也不要自动禁用它
                try
                {
                    // CreateSubKey also creates DoNotDisableAddinList when it is missing. The
                    // add-in name is stored with value 1, and Uninstall later removes that value
                    // for every version.
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(resRoot + @"\DoNotDisableAddinList"))
                        if (k != null) k.SetValue(ADDIN, 1, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    Log.Warn("写入 Office " + ver + " 的「不自动禁用」名单失败：" + ex.Message);
                }
            }
            // 再强制一次 LoadBehavior=3
            try
            {
                // Only the HKCU registration is touched. When that key does not exist, as after a
                // machine-wide install, nothing is written.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\GBTHelper", true))
                    if (k != null) k.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
            catch { }
            if (cleared > 0)
                Log.Ok("已清理 " + cleared + " 条 " + ADDIN + " 的历史禁用/崩溃记录");
            else
                Log.Info("未发现 " + ADDIN + " 的历史禁用/崩溃记录");
        }

        private static void WriteUninstallEntry(InstallOptions o)
        {
            try
            {
                // The path of the running setup program. It is checked for empty below before
                // being copied or written as the uninstall command.
                string selfExe = Assembly.GetExecutingAssembly().Location;

                // 把正在运行的安装程序复制到安装目录（覆盖旧版本留下的 Setup.exe），但自己就在那里时不复制。
                string installedExe = Path.Combine(o.InstallDir, "Setup.exe");
                try
                {
                    // The copy is skipped when the Setup.exe in the install folder is the running
                    // program itself. A copy over an older Setup.exe overwrites it.
                    if (!string.IsNullOrEmpty(selfExe) && File.Exists(selfExe) &&
                        !string.Equals(installedExe, selfExe, StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(selfExe, installedExe, true);
                        Log.Info("已把安装程序复制到安装目录，供卸载使用");
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn("复制安装程序到安装目录失败：" + ex.Message);
                }

                // 卸载入口指向安装目录里的 Setup.exe；不存在时退回正在运行的安装程序。
                string uninstallExe = File.Exists(installedExe) ? installedExe : selfExe;

                // EstimatedSize sums the payload file sizes and stores whole kilobytes. For
                // example, 3,145,728 bytes give 3072. Files that cannot be measured add 0.
                long size = 0;
                foreach (string name in Ctx.PayloadFiles)
                {
                    try { size += new FileInfo(Path.Combine(o.InstallDir, name)).Length; }
                    catch { }
                }

                // Uses the same hive rule as the add-in key, and FindInstalledDir reads
                // InstallLocation back from here. If CreateSubKey returns null, the method returns
                // without writing and without a success log.
                using (RegistryKey k = (o.PerUser ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper"))
                {
                    if (k == null) return;
                    k.SetValue("DisplayName", "GB/T 1.1 标准编写助手", RegistryValueKind.String);
                    k.SetValue("DisplayVersion", Ctx.Version, RegistryValueKind.String);
                    k.SetValue("Publisher", "GBTHelper", RegistryValueKind.String);
                    k.SetValue("DisplayIcon", Path.Combine(o.InstallDir, "GBTHelper.vsto"), RegistryValueKind.String);
                    k.SetValue("InstallLocation", o.InstallDir, RegistryValueKind.String);
                    // The path is quoted so that spaces in the folder survive. The uninstall
                    // commands run the same Setup.exe with /uninstall, adding /quiet for the
                    // silent form.
                    k.SetValue("UninstallString", "\"" + uninstallExe + "\" /uninstall", RegistryValueKind.String);
                    k.SetValue("QuietUninstallString", "\"" + uninstallExe + "\" /uninstall /quiet", RegistryValueKind.String);
                    try { k.SetValue("InstallSource", selfExe ?? "", RegistryValueKind.String); } catch { }
                    // These flags tell the Windows program list that the entry offers no modify or
                    // repair action.
                    k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    k.SetValue("EstimatedSize", (int)(size / 1024), RegistryValueKind.DWord);
                }
                Log.Ok("已写入「程序和功能」卸载项");
            }
            catch (Exception ex)
            {
                Log.Warn("写入卸载项失败：" + ex.Message);
            }
        }

        // ==================================================================== 自检

        private static int SelfCheck(string installDir, RegistryKey hive, out string summary)
        {
            // Each failed check adds one to problems and logs its reason. Install adds this count
            // to its own reminder count.
            int problems = 0;
            var lines = new List<string>();

            string dll = Path.Combine(installDir, "GBTHelper.dll");
            if (File.Exists(dll))
            {
                // The DLL only needs to exist for this check to pass; an empty FileVersion still
                // counts as present.
                string ver = FileVersionInfo.GetVersionInfo(dll).FileVersion;
                Log.Ok("程序版本：" + ver);
                lines.Add("程序版本 " + ver);
            }
            else
            {
                Log.Err("缺少程序文件：" + dll);
                problems++;
            }

            string manifest = null;
            try
            {
                using (RegistryKey k = hive.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\GBTHelper"))
                    manifest = k == null ? null : k.GetValue("Manifest") as string;
            }
            catch { }
            if (!string.IsNullOrEmpty(manifest))
            {
                // Parses the same "uri|vstolocal" format that Install writes. If the part before
                // '|' is not a valid URI, the raw text is used as the path.
                string p = manifest.Split('|')[0];
                string local = p;
                try { local = new Uri(p).LocalPath; } catch { }
                if (File.Exists(local))
                    Log.Ok("注册表指向的清单存在：" + p);
                else
                {
                    Log.Err("注册表指向的清单不存在：" + p);
                    problems++;
                }
            }
            else
            {
                Log.Err("注册表里没有 Manifest 值");
                problems++;
            }

            // A missing key or value, or an unreadable one, leaves 0. That counts as a problem,
            // just like any other value that is not 3.
            int lb = 0;
            try
            {
                using (RegistryKey k = hive.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\GBTHelper"))
                {
                    object o = k == null ? null : k.GetValue("LoadBehavior");
                    if (o != null) lb = Convert.ToInt32(o);
                }
            }
            catch { }
            if (lb == 3)
                Log.Ok("LoadBehavior = 3（随 Word 启动自动加载）");
            else
            {
                Log.Warn("LoadBehavior = " + lb + "（不是 3：Word 可能因历史故障把它禁用了，重开 Word 一般会恢复）");
                problems++;
            }

            // The trust key is looked up under HKCU whatever the hive, because Install always
            // writes it there.
            string inclPath = @"Software\Microsoft\VSTO\Security\Inclusion\" + Text.InclusionGuid().ToString("D");
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(inclPath))
            {
                if (k != null) Log.Ok("VSTO 信任条目已写入");
                else
                {
                    Log.Warn("VSTO 信任条目缺失（首次打开时 Word 可能弹一次信任提示）");
                    problems++;
                }
            }

            // Re-reads the runtime key, so a runtime installed automatically in step 0 passes
            // here.
            if (HasVstoRuntime()) Log.Ok("VSTO 运行时已安装");
            else
            {
                Log.Err("VSTO 运行时缺失");
                problems++;
            }

            if (problems == 0)
            {
                Log.Ok("自检全部通过");
                // An empty summary signals a clean check. Install uses IsNullOrEmpty on it to
                // decide whether to join it with the reminders.
                summary = "";
            }
            else
            {
                Log.Warn("自检有 " + problems + " 项需要处理，见上面的提示。");
                summary = "自检有 " + problems + " 项需要处理，详见日志。";
            }
            return problems;
        }

        // ==================================================================== VSTO 运行时

        /// <summary>下载官方 VSTO 再分发包并静默安装。失败只返回 false，由调用方提示，绝不抛异常。</summary>
        private static bool InstallVstoRuntime(Action<StepEvent> report, int stepIndex, Func<bool> isCancelled)
        {
            // The redistributable is run silently, which needs an administrator process. Otherwise
            // the method returns false at once without downloading.
            if (!Ctx.IsAdmin)
            {
                Log.Info("当前进程不是管理员，无法静默安装运行时。");
                return false;
            }
            // A random six-hex-digit suffix in the temp folder keeps this download apart from any
            // other. The finally block deletes the file on every outcome.
            string path = Path.Combine(Path.GetTempPath(), "vstor_redist_" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".exe");
            try
            {
                // Adds TLS 1.2 to whatever protocols are already enabled for this process; a
                // failure to set it is ignored.
                try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }

                bool downloaded = false;
                // Sources are tried in order. Cancellation is checked before each attempt, and a
                // failed or too-small download deletes its partial file before the next source is
                // tried.
                foreach (string url in VstoUrls)
                {
                    if (isCancelled()) return false;
                    try
                    {
                        Log.Info("正在下载 VSTO 运行时（约 40 MB）：" + url);
                        DownloadWithProgress(url, path, report, stepIndex);
                        long len = new FileInfo(path).Length;
                        // A file under 20 MiB (20,971,520 bytes) is rejected as not being the
                        // installer, and the next source is tried.
                        if (len < 20L * 1024 * 1024) throw new InvalidOperationException("下载文件只有 " + len + " 字节，不像是安装包");
                        Log.Ok("已下载：" + Text.FormatSize(len));
                        downloaded = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("下载失败：" + ex.Message);
                        try { if (File.Exists(path)) File.Delete(path); } catch { }
                    }
                }
                if (!downloaded) return false;

                Log.Info("正在静默安装（/quiet /norestart，通常 1~2 分钟，请勿关闭窗口）……");
                // UseShellExecute false starts the downloaded file directly with the silent,
                // no-restart arguments.
                var psi = new ProcessStartInfo(path, "/quiet /norestart");
                psi.UseShellExecute = false;
                using (Process p = Process.Start(psi))
                {
                    // Waits up to 10 minutes (600,000 ms). The exit code is only logged; success
                    // is decided by the registry check after a 2-second pause.
                    if (p != null && !p.WaitForExit(10 * 60 * 1000))
                    {
                        Log.Warn("VSTO 运行时安装超时。");
                        return false;
                    }
                    if (p != null) Log.Info("安装程序退出码：" + p.ExitCode);
                }
                Thread.Sleep(2000);
                return HasVstoRuntime();
            }
            catch (Exception ex)
            {
                Log.Warn("自动安装 VSTO 运行时失败：" + ex.Message);
                return false;
            }
            finally
            {
                try { if (File.Exists(path)) File.Delete(path); } catch { }
            }
        }

        /// <summary>带进度回调的下载。</summary>
        private static void DownloadWithProgress(string url, string target, Action<StepEvent> report, int stepIndex)
        {
            // The download starts asynchronously so progress events can be reported, while the
            // calling thread blocks on the event until the download completes or times out.
            using (var wc = new System.Net.WebClient())
            {
                wc.Headers.Add("User-Agent", "GBTHelper-Setup/" + Ctx.Version);
                var done = new ManualResetEvent(false);
                Exception error = null;

                wc.DownloadProgressChanged += (s, e) =>
                {
                    if (report == null) return;
                    // Percent is the download percentage divided by 7 and capped at 15, so the bar
                    // moves only within the first part of step 0. For example, 70 % gives 10 and
                    // 100 % gives 14.
                    report(new StepEvent
                    {
                        Index = stepIndex,
                        Title = InstallSteps[stepIndex],
                        State = StepState.Running,
                        Message = "正在下载 VSTO 运行时：" + Text.FormatSize(e.BytesReceived)
                                 + " / " + (e.TotalBytesToReceive > 0 ? Text.FormatSize(e.TotalBytesToReceive) : "?")
                                 + "（" + e.ProgressPercentage + "%）",
                        Percent = Math.Min(15, e.ProgressPercentage / 7),
                    });
                };
                // The completion handler stores the error (null on success) and releases the
                // waiting thread.
                wc.DownloadFileCompleted += (s, e) => { error = e.Error; done.Set(); };
                wc.DownloadFileAsync(new Uri(url), target);
                // Waits at most 15 minutes. On timeout the download is cancelled and a
                // TimeoutException goes to the caller's per-source catch.
                if (!done.WaitOne(TimeSpan.FromMinutes(15)))
                {
                    try { wc.CancelAsync(); } catch { }
                    throw new TimeoutException("下载超时（15 分钟）");
                }
                // The download error is rethrown on the calling thread, so InstallVstoRuntime logs
                // it and moves on to the next source.
                if (error != null) throw error;
            }
        }

        // ==================================================================== 自动启动 Word

        /// <summary>后台拉起一个 Word 实例，触发加载项并显式连接；随后干净退出。</summary>
        private static bool ConnectWordAddin()
        {
            // The worker thread sets ok and failure, and they are read only after Join returns.
            bool ok = false;
            Exception failure = null;
            // Word automation runs on its own thread set to STA before Start, and the caller waits
            // for it at most 90 seconds.
            var t = new Thread(() =>
            {
                dynamic app = null;
                try
                {
                    // The ProgID lookup returns null when Word is not registered for automation.
                    // The thread then exits with ok still false.
                    Type tp = Type.GetTypeFromProgID("Word.Application");
                    if (tp == null)
                    {
                        Log.Info("未检测到 Microsoft Word，跳过自动启动验证。");
                        return;
                    }
                    // Word is driven late-bound through dynamic. Optional settings sit in their
                    // own try blocks so that one member failing does not abort the check.
                    app = Activator.CreateInstance(tp);
                    try { app.Visible = false; } catch { }
                    try { app.DisplayAlerts = 0; } catch { }
                    // 刷新加载项列表
                    try { app.COMAddIns.Update(); } catch { }
                    dynamic addin = null;
                    int total = 0;
                    // Count is read once, and items are then fetched by 1-based index. An item
                    // that fails to read is skipped.
                    try { total = (int)app.COMAddIns.Count; } catch { total = 0; }
                    // Word 的 COM 集合是 1 基索引
                    for (int i = 1; i <= total; i++)
                    {
                        try
                        {
                            dynamic a = app.COMAddIns.Item(i);
                            string pid = (string)a.ProgID;
                            // The match is by ProgID "GBTHelper", the same name as the Addins
                            // registry key that Install created.
                            if (string.Equals(pid, "GBTHelper", StringComparison.OrdinalIgnoreCase))
                            {
                                addin = a;
                                break;
                            }
                        }
                        catch { }
                    }
                    if (addin == null)
                    {
                        Log.Warn("Word 启动后没有找到 GBTHelper 加载项；请查看注册表/信任条目，或重开 Word 再试。");
                        return;
                    }
                    try
                    {
                        // Setting Connect asks Word to load the add-in now. The loop below polls
                        // 20 times at 250 ms, about 5 seconds, before deciding.
                        if (!(bool)addin.Connect) addin.Connect = true;
                    }
                    catch { }
                    // 等到 Connect 真的变成 true（最多约 5 秒）
                    for (int i = 0; i < 20; i++)
                    {
                        if ((bool)addin.Connect) break;
                        Thread.Sleep(250);
                    }
                    if ((bool)addin.Connect)
                    {
                        Log.Ok("Word 已自动加载并连接 GBTHelper，加载项处于启用状态");
                        ok = true;
                    }
                    else
                        Log.Warn("GBTHelper 已注册但本次未连接；请完全退出 Word 后重新打开。");
                }
                catch (Exception ex)
                {
                    failure = ex;
                    Log.Warn("自动启动 Word 验证失败：" + ex.Message);
                }
                finally
                {
                    // Word is quit without saving and the COM object is released in every outcome
                    // once it has been created.
                    if (app != null)
                    {
                        try { app.Quit(0); } catch { }   // 0 = wdDoNotSaveChanges
                        try { Marshal.ReleaseComObject(app); } catch { }
                    }
                }
            });
            // The background flag keeps this thread from holding the process open. On a 90-second
            // timeout the method returns false while the worker may still be running.
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            if (!t.Join(TimeSpan.FromSeconds(90)))
            {
                Log.Warn("Word 自动验证超时（90 秒），已跳过。");
                return false;
            }
            // A failure adds only an extra log line; the return value is ok either way.
            if (failure != null && !ok)
                Log.Info("（Word 自动验证未成功，不影响安装结果）");
            return ok;
        }

        // ==================================================================== 卸载

        public static InstallResult Uninstall(string installDir, bool removeUserData,
                                              Action<StepEvent> report, Func<bool> isCancelled)
        {
            // Unlike Install, Uninstall continues past failed steps and sets Success true at the
            // end. Cancellation is checked only once, after step 0, and returns a result whose
            // Success is false.
            var result = new InstallResult();
            int total = UninstallSteps.Length;
            Action<int, StepState, string> say = (idx, state, msg) =>
            {
                if (report == null) return;
                report(new StepEvent
                {
                    Index = idx,
                    Title = UninstallSteps[idx],
                    State = state,
                    Message = msg,
                    Percent = Math.Min(100, (int)Math.Round((idx + (state == StepState.Done ? 1.0 : 0.35)) / total * 100.0)),
                });
            };

            Log.Prepare();
            Log.Head("开始卸载");

            say(0, StepState.Running, "正在删除加载项注册…");
            try
            {
                // The registration is removed from both hives whatever the install scope. With
                // false, a missing key is not an error. If the HKLM delete throws, a warning is
                // logged but the step is still reported as Done.
                foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                    hive.DeleteSubKeyTree(@"Software\Microsoft\Office\Word\Addins\GBTHelper", false);
                Log.Ok(@"已删除加载项注册项：Software\Microsoft\Office\Word\Addins\GBTHelper");
            }
            catch (Exception ex) { Log.Warn("删除加载项注册项失败：" + ex.Message); }
            say(0, StepState.Done, "已删除");
            if (isCancelled()) return result;

            say(1, StepState.Running, "正在删除 VSTO 信任条目…");
            int removed = 0;
            try
            {
                using (RegistryKey inc = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VSTO\Security\Inclusion"))
                {
                    if (inc != null)
                    {
                        // Trust keys are named by GUID, so each one is opened and only those whose
                        // Url contains GBTHelper.vsto are removed. Trust entries of other add-ins
                        // stay, and unreadable keys are skipped.
                        foreach (string name in inc.GetSubKeyNames())
                        {
                            string p = @"Software\Microsoft\VSTO\Security\Inclusion\" + name;
                            try
                            {
                                using (RegistryKey gk = Registry.CurrentUser.OpenSubKey(p))
                                {
                                    string url = gk == null ? null : gk.GetValue("Url") as string;
                                    if (url == null || url.IndexOf("GBTHelper.vsto", StringComparison.OrdinalIgnoreCase) < 0)
                                        continue;
                                }
                                Registry.CurrentUser.DeleteSubKeyTree(p, false);
                                removed++;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            if (removed > 0) Log.Ok("已删除 " + removed + " 条 VSTO 信任条目");
            else Log.Info("没有找到与本加载项匹配的 VSTO 信任条目");
            say(1, StepState.Done, removed > 0 ? "已删除 " + removed + " 条" : "无匹配条目");

            say(2, StepState.Running, "正在清理故障记录与白名单…");
            // Removes the add-in's DoNotDisableAddinList value for every listed Office version,
            // then its WPS whitelist value. Missing keys are ignored.
            foreach (string ver in Ctx.OfficeVersions)
            {
                try
                {
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(
                        @"Software\Microsoft\Office\" + ver + @"\Word\Resiliency\DoNotDisableAddinList", true))
                        if (k != null) k.DeleteValue("GBTHelper", false);
                }
                catch { }
            }
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\WPS\AddinsWL", true))
                    if (k != null) k.DeleteValue("GBTHelper", false);
            }
            catch { }
            Log.Ok("已清理故障保护项与 WPS 白名单");
            say(2, StepState.Done, "已清理");

            say(3, StepState.Running, "正在删除程序文件…");
            bool filesGone = false;
            try
            {
                if (Directory.Exists(installDir))
                {
                    // A running uninstaller inside the install folder cannot delete itself. In
                    // that case the other files and subfolders are deleted one by one and the
                    // program file is scheduled for deletion at restart. Trailing backslashes are
                    // trimmed so that "C:\X\" and "C:\X" compare equal.
                    string selfPath = Assembly.GetExecutingAssembly().Location;
                    bool selfInside = !string.IsNullOrEmpty(selfPath) &&
                        string.Equals(Path.GetDirectoryName(selfPath).TrimEnd('\\'), installDir.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
                    if (selfInside)
                    {
                        foreach (string f in Directory.GetFiles(installDir))
                        {
                            if (string.Equals(f, selfPath, StringComparison.OrdinalIgnoreCase)) continue;
                            try { File.Delete(f); } catch { }
                        }
                        foreach (string d in Directory.GetDirectories(installDir))
                            try { Directory.Delete(d, true); } catch { }
                        // filesGone may be set here, but the folder still holds the running
                        // program. The Directory.Exists check below then schedules the folder and
                        // resets filesGone to false.
                        if (NativeMethods.DeleteOnReboot(selfPath))
                        {
                            Log.Ok("程序文件已删除；卸载程序自身安排在重启后清理。");
                            filesGone = true;
                        }
                        else
                        {
                            Log.Warn("卸载程序自身未能安排删除，可稍后手动删除：" + installDir);
                        }
                    }
                    else
                    {
                        Directory.Delete(installDir, true);
                        Log.Ok("已删除加载项文件：" + installDir);
                        filesGone = true;
                    }
                }
                else
                {
                    Log.Info("安装目录不存在，跳过：" + installDir);
                    filesGone = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("安装目录未能整棵删除：" + ex.Message);
                // When a whole-tree delete throws, the method falls back to deleting file by file.
                filesGone = ForceDeleteDir(installDir);
            }
            // 只要目录还在，就登记重启后清理
            if (Directory.Exists(installDir))
            {
                // Any folder that still exists is registered for deletion at restart, and the step
                // is reported as not fully removed.
                Log.Warn("安装目录仍有残留，已安排重启后清理：" + installDir);
                NativeMethods.DeleteOnReboot(installDir);
                filesGone = false;
            }
            say(3, StepState.Done, filesGone ? "已删除" : "未删干净（重启后自动清理）");

            say(4, StepState.Running, "正在删除卸载项…");
            // Removes the Programs and Features entry from both hives. Exceptions are ignored, so
            // this step always reports Done.
            try { foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine }) hive.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper", false); Log.Ok("已删除「程序和功能」卸载项"); }
            catch { }
            say(4, StepState.Done, "已删除");

            // Templates are always removed, config only when removeUserData is set, and the export
            // folder is never touched.
            string userDir = Ctx.UserDataRoot;
            string exportDir = Path.Combine(userDir, "export");
            if (Directory.Exists(userDir))
            {
                DeleteDirIfExists(Path.Combine(userDir, "templates"), "模板");
                if (removeUserData)
                    DeleteDirIfExists(Path.Combine(userDir, "config"), "规则配置");
                else
                    Log.Info("规则配置已保留：" + Path.Combine(userDir, "config"));
                if (Directory.Exists(exportDir))
                    Log.Info("已导出的修改意见表保留不动：" + exportDir);
            }

            CleanUpdateCache();

            // The log file is closed first so that DeleteLogFiles can delete it.
            Log.StopFile();
            DeleteLogFiles(userDir);

            Log.Head("卸载完成");
            result.Success = true;
            // The summary lists what was kept. When config was kept, "、规则配置" is appended after the
            // export folder.
            result.Summary = "已删除：安装目录、模板、日志。"
                           + "\r\n已保留：导出的修改意见表（" + exportDir + "）" + (removeUserData ? "。" : "、规则配置。")
                           + "\r\n请重新启动 Word 使改动生效。";
            return result;
        }

        /// <summary>整棵删除一个目录；失败则登记为「重启后删除」。</summary>
        private static bool DeleteDirIfExists(string dir, string label)
        {
            // A missing folder counts as success. After a failed delete the method tries
            // ForceDeleteDir and then restart scheduling, and returns false only in that last
            // case.
            try
            {
                if (!Directory.Exists(dir))
                {
                    Log.Info(label + "目录不存在，跳过：" + dir);
                    return true;
                }
                Directory.Delete(dir, true);
                Log.Ok("已删除" + label + "：" + dir);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(label + "未能整棵删除：" + ex.Message);
                if (ForceDeleteDir(dir))
                {
                    Log.Ok("已删除" + label + "（逐个文件清理）：" + dir);
                    return true;
                }
                NativeMethods.DeleteOnReboot(dir);
                Log.Warn(label + "已安排重启后清理：" + dir);
                return false;
            }
        }

        /// <summary>逐个文件删除目录内容；删不掉的登记重启后清理。</summary>
        private static bool ForceDeleteDir(string dir)
        {
            // Locked files are scheduled for deletion at restart. A subfolder that resists a
            // recursive delete is handled by the same method recursively. The final non-recursive
            // delete of dir fails while any scheduled file is left, and the method then returns
            // false.
            try
            {
                if (!Directory.Exists(dir)) return true;
                foreach (string f in Directory.GetFiles(dir))
                {
                    try { File.Delete(f); }
                    catch { NativeMethods.DeleteOnReboot(f); }
                }
                foreach (string d in Directory.GetDirectories(dir))
                {
                    try { Directory.Delete(d, true); }
                    catch { ForceDeleteDir(d); }
                }
                try { Directory.Delete(dir, false); }
                catch { return false; }
                // Returns true only when the folder is really gone.
                return !Directory.Exists(dir);
            }
            catch { return false; }
        }

        private static void DeleteLogFiles(string root)
        {
            // The targets are the top-level *.log files in root, the two fixed log names and
            // Ctx.LogPath, deduplicated by exact path string. Names that do not exist are skipped.
            var targets = new List<string>();
            try
            {
                if (Directory.Exists(root))
                    targets.AddRange(Directory.GetFiles(root, "*.log"));
            }
            catch (Exception ex) { Log.Warn("扫描日志目录失败：" + ex.Message); }
            foreach (string extra in new[] { "setup.log", "gbthelper.log" })
            {
                string p = Path.Combine(root, extra);
                if (!targets.Contains(p)) targets.Add(p);
            }
            // 安装器自己管着的那份日志一定要收掉
            if (!string.IsNullOrEmpty(Ctx.LogPath) && !targets.Contains(Ctx.LogPath))
                targets.Add(Ctx.LogPath);

            int removed = 0;
            foreach (string p in targets)
            {
                try
                {
                    if (!File.Exists(p)) continue;
                    File.Delete(p);
                    removed++;
                }
                catch
                {
                    // A file scheduled for deletion at restart is also counted as removed.
                    if (NativeMethods.DeleteOnReboot(p)) removed++;
                    else Log.Warn("日志未能删除（可能被占用）：" + p);
                }
            }
            Log.Info(removed > 0 ? "已删除日志文件 " + removed + " 个" : "没有需要删除的日志文件");
        }

        // ==================================================================== 自测

        private static void ProbeRegistry(StringBuilder sb, string path, bool deleteAfter)
        {
            // Appends one report line for an HKCU path: whether the key opened for writing or had
            // to be created, and whether a temporary DWORD could be written and removed.
            sb.Append("  " + path + " -> ");
            bool created = false;
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    if (k == null)
                    {
                        sb.Append("打不开(可写) ");
                        try
                        {
                            using (RegistryKey w = Registry.CurrentUser.CreateSubKey(path))
                                created = w != null;
                            sb.Append(created ? "CreateSubKey=OK " : "CreateSubKey=null ");
                        }
                        catch (Exception ex) { sb.Append("CreateSubKey 失败(" + ex.GetType().Name + ":" + ex.Message + ") "); }
                    }
                    else sb.Append("OpenKey(写)=OK ");

                    using (RegistryKey w = Registry.CurrentUser.OpenSubKey(path, true))
                    {
                        // The "__probe" value is written and deleted at once, so values already in
                        // the key are left untouched.
                        if (w != null) { w.SetValue("__probe", 1, RegistryValueKind.DWord); w.DeleteValue("__probe", false); sb.Append("SetValue=OK"); }
                    }
                }
            }
            catch (Exception ex) { sb.Append("异常(" + ex.GetType().Name + ":" + ex.Message + ")"); }
            // Only a key that this probe created is deleted, and only when deleteAfter is set.
            if (deleteAfter && created)
            {
                try { Registry.CurrentUser.DeleteSubKeyTree(path, false); sb.Append("  [已清理]"); } catch { }
            }
            sb.AppendLine();
        }

        /// <summary>环境诊断 + 注册表写探测 + 释放后校验。不安装、不启动 Word。</summary>
        public static bool SelfTest(string outPath)
        {
            var sb = new StringBuilder();
            bool ok = true;
            // The report starts with the time, package version and process rights, then lists the
            // environment probe, the registry probes and the payload check.
            sb.AppendLine("GBTHelper 安装包自测  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine("安装包版本：" + Ctx.Version);
            sb.AppendLine("进程权限：" + (Ctx.IsAdmin ? "管理员" : "普通用户"));

            // Probes the default program folder, not a folder chosen by the user.
            EnvReport env = Probe(Ctx.DefaultProgramDir);
            sb.AppendLine("操作系统：" + env.OsText + "  受支持=" + env.OsSupported
                          + (env.OsProblem == null ? "" : "  [" + env.OsProblem + "]"));
            sb.AppendLine(".NET：" + env.NetFxText + "  [ok=" + env.NetFxOk + "]");
            sb.AppendLine("VSTO 运行时：" + (env.VstoOk ? "已安装" : "缺失"));
            sb.AppendLine("Office：" + (env.OfficeText ?? "未检测到"));
            sb.AppendLine("WPS：" + (env.WpsOk ? "已安装" : "未检测到"));
            sb.AppendLine("Word 正在运行：" + env.WordRunning);
            sb.AppendLine("已安装版本：" + (env.InstalledVersion ?? "无"));
            sb.AppendLine("目标目录：" + env.InstallDir + "  可写=" + env.TargetWritable);
            sb.AppendLine("进程位数：" + (Environment.Is64BitProcess ? "64" : "32"));
            sb.AppendLine();

            sb.AppendLine("注册表写探测：");
            // The throwaway key is deleted afterwards. The remaining three are the real paths
            // Install writes; they are probed in place, so a key that was created there is left
            // behind.
            ProbeRegistry(sb, @"Software\GBTHelperProbe", true);
            ProbeRegistry(sb, @"Software\Microsoft\Office\Word\Addins\GBTHelper", false);
            ProbeRegistry(sb, @"Software\Microsoft\VSTO\Security\Inclusion\" + Text.InclusionGuid().ToString("D"), false);
            ProbeRegistry(sb, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GBTHelper", false);
            sb.AppendLine();

            // 释放到临时目录并校验（不写安装目录）
            string tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(outPath)),
                                      "gbth_selftest_" + Guid.NewGuid().ToString("N").Substring(0, 6));
            // The payload is extracted into a uniquely named folder next to outPath, not into the
            // install folder, and re-hashed. The finally block deletes that folder.
            try
            {
                Directory.CreateDirectory(tmp);
                Dictionary<string, string> hashes = ReleasePayload(tmp);
                if (hashes == null) { sb.AppendLine("!! 释放失败"); ok = false; }
                else
                {
                    foreach (string name in Ctx.PayloadFiles)
                    {
                        string path = Path.Combine(tmp, name);
                        string actual = Text.Sha256(path);
                        bool same = string.Equals(actual, hashes[name], StringComparison.OrdinalIgnoreCase);
                        if (!same) ok = false;
                        // Each line shows OK or FAIL, the file name, its size and the first 16 hex
                        // digits of its hash.
                        sb.AppendLine((same ? "OK   " : "FAIL ") + name + "  " + new FileInfo(path).Length + " 字节  " + actual.Substring(0, 16) + "…");
                    }
                    string rsa = Text.ExtractRsaKeyValue(Path.Combine(tmp, "GBTHelper.vsto"));
                    sb.AppendLine("部署清单签名公钥：" + (string.IsNullOrEmpty(rsa) ? "!! 缺失" : "已找到（" + rsa.Length + " 字符）"));
                    // A missing signing key fails the test, because Install cannot write the trust
                    // entry without it.
                    if (string.IsNullOrEmpty(rsa)) ok = false;

                    string dll = Path.Combine(tmp, "GBTHelper.dll");
                    sb.AppendLine("DLL 文件版本：" + FileVersionInfo.GetVersionInfo(dll).FileVersion);
                    sb.AppendLine("Inclusion GUID：" + Text.InclusionGuid().ToString("D"));
                }
            }
            catch (Exception ex) { sb.AppendLine("!! 异常：" + ex); ok = false; }
            finally { try { if (Directory.Exists(tmp)) Directory.Delete(tmp, true); } catch { } }

            sb.AppendLine();
            sb.AppendLine(ok ? "结果：PASS" : "结果：FAIL");
            // The report is written as UTF-8 with a byte-order mark so the Chinese text is read
            // with the right encoding. The return value matches the PASS/FAIL line.
            File.WriteAllText(outPath, sb.ToString(), new UTF8Encoding(true));
            return ok;
        }
    }
}
