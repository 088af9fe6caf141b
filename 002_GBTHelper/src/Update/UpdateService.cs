/*
 * Checks a JSON update feed for a newer release, downloads and verifies an installer, and keeps a
 * small persistent state. Check reads the feed into UpdateInfo and compares its version with the
 * assembly's. CheckInBackground adds once-a-day throttling and filters out skipped or
 * already-notified versions. Download streams a listed file to a .part file, checks its SHA-256
 * and renames it into place, and FindCachedInstaller reuses a verified earlier download. The state
 * (last check time, notified and skipped versions, telemetry switch) is stored as key=value lines
 * in update-state.txt in the config directory, and writes are serialised by a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Update
{
    /// <summary>更新源上的一个安装包下载地址（多个地址互为备用源）。</summary>
    [DataContract]
    internal sealed class UpdateFile
    {
        [DataMember(Name = "url")] public string Url;
        /// <summary>
        /// Serves as the progress total only when the response carries no Content-Length.
        /// </summary>
        [DataMember(Name = "size")] public long Size;
        /// <summary>
        /// An empty value makes Download accept any content, while FindCachedInstaller never reuses
        /// a file without one.
        /// </summary>
        [DataMember(Name = "sha256")] public string Sha256;
    }

    /// <summary>更新源（update.json）描述的一个版本。</summary>
    [DataContract]
    internal sealed class UpdateInfo
    {
        /// <summary>
        /// Deserialization skips these initialisers, which is why Check replaces null Notes and
        /// Files afterwards.
        /// </summary>
        [DataMember(Name = "version")] public string Version = string.Empty;
        [DataMember(Name = "force")] public bool Force;
        [DataMember(Name = "notes")] public List<string> Notes = new List<string>();
        [DataMember(Name = "files")] public List<UpdateFile> Files = new List<UpdateFile>();
    }

    /// <summary>
    /// On failure Ok is false and Error is set; HasNew and Info are meaningful only when Ok is
    /// true.
    /// </summary>
    internal sealed class UpdateCheckResult
    {
        public bool Ok;
        public string Error;
        public bool HasNew;
        public UpdateInfo Info;
    }

    /// <summary>
    /// 检测升级、下载安装包、记住检测 / 提示 / 跳过的版本。
    /// 更新源地址取环境变量 GBTHELPER_UPDATE_FEED，其次取配置目录 update-feed.txt 的首行。
    /// </summary>
    internal static class UpdateService
    {
        private const string DefaultFeed = "https://download.example/update.json";
        /// <summary>
        /// Applied to the request timeout and, for HTTP, to each stream read.
        /// </summary>
        private const int TimeoutMs = 12000;
        /// <summary>
        /// Guards the read-modify-write of the state file in SetState; reads are not locked.
        /// </summary>
        private static readonly object Sync = new object();

        public static string CurrentVersion
        {
            // ToString(3) gives major.minor.build, for example 1.4.2, so the revision number is
            // ignored.
            get { return typeof(UpdateService).Assembly.GetName().Version.ToString(3); }
        }

        public static string FeedUrl
        {
            get
            {
                // The environment variable wins; next comes the first non-blank line of
                // update-feed.txt that does not start with #; otherwise the default. A read error
                // is logged and falls through to the default.
                string env = Environment.GetEnvironmentVariable("GBTHELPER_UPDATE_FEED");
                if (!string.IsNullOrWhiteSpace(env)) return env.Trim();
                try
                {
                    string path = Path.Combine(AppPaths.ConfigDir, "update-feed.txt");
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#", StringComparison.Ordinal)) return line.Trim();
                    }
                }
                catch (Exception ex) { Diag.Log("UpdateService：读取更新源设置失败：" + ex.Message); }
                return DefaultFeed;
            }
        }

        public static UpdateCheckResult Check()
        {
            string url = FeedUrl;
            try
            {
                UpdateInfo info = null;
                using (var response = Open(url))
                using (var stream = response.GetResponseStream())
                {
                    // Malformed JSON leaves info null and is reported below as a format error
                    // rather than a connection error.
                    try { info = (UpdateInfo)new DataContractJsonSerializer(typeof(UpdateInfo)).ReadObject(stream); }
                    catch (SerializationException) { }
                }
                Version online;
                // Version.TryParse needs two to four numeric parts, so a value like v1.2 counts as
                // a bad format.
                if (info == null || !Version.TryParse(info.Version, out online))
                {
                    return new UpdateCheckResult { Error = "更新信息格式不对：" + url };
                }
                if (info.Notes == null) info.Notes = new List<string>();
                if (info.Files == null) info.Files = new List<UpdateFile>();
                // For example, online 1.5.0 against local 1.4.2 is new; an equal or older online
                // version is not.
                bool hasNew = online > Version.Parse(CurrentVersion);
                Diag.Log("UpdateService：线上 " + info.Version + "，本地 " + CurrentVersion + (hasNew ? "，有更新" : "，无更新"));
                return new UpdateCheckResult { Ok = true, HasNew = hasNew, Info = info };
            }
            catch (Exception ex)
            {
                // Network and HTTP errors land here; for example, GetResponse throws a
                // WebException for an error status.
                Diag.Log("UpdateService：检测失败 " + url + "：" + ex.Message);
                return new UpdateCheckResult { Error = "连不上更新服务器：" + ex.Message };
            }
        }

        /// <summary>
        /// 下载安装包到数据目录 update\ 下并校验 SHA-256；每个源试两次，失败换下一个源。
        /// progress(百分比, 已下字节, 总字节)，总长未知时百分比为 -1。
        /// </summary>
        public static string Download(UpdateInfo info, Action<int, long, long> progress, out string error)
        {
            error = null;
            if (info == null || info.Files == null || info.Files.Count == 0)
            {
                error = "更新信息里没有下载地址。";
                return null;
            }
            string dir = AppPaths.Join("update");
            Directory.CreateDirectory(dir);
            foreach (UpdateFile file in info.Files)
            {
                for (int attempt = 1; attempt <= 2; attempt++)
                {
                    // The name combines the feed version with the URL's file name, and the .part
                    // file sits beside it, so the target path appears only after a download has
                    // passed the hash check.
                    string target = InstallerPath(info, file);
                    string part = target + ".part";
                    try
                    {
                        using (var response = Open(file.Url))
                        using (var input = response.GetResponseStream())
                        using (var output = File.Create(part))
                        {
                            // A Content-Length of 0 or -1 falls back to file.Size; when both are
                            // unknown the percentage reported is -1.
                            long total = response.ContentLength > 0 ? response.ContentLength : file.Size;
                            long done = 0;
                            var buffer = new byte[81920];
                            int read;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, read);
                                done += read;
                                // The product is taken in long, so large files cannot overflow it;
                                // for example, 5,000,000 of 20,000,000 bytes reports 25.
                                if (progress != null) progress(total > 0 ? (int)(done * 100 / total) : -1, done, total);
                            }
                        }
                        // A mismatch deletes the partial file and throws into the catch below,
                        // which counts as a failed attempt.
                        if (!HashMatches(part, file.Sha256))
                        {
                            File.Delete(part);
                            throw new InvalidDataException("SHA-256 校验不一致");
                        }
                        // File.Move fails if the target exists, so an older copy is removed first.
                        if (File.Exists(target)) File.Delete(target);
                        File.Move(part, target);
                        Diag.Log("UpdateService：已下载 " + file.Url + " → " + target);
                        return target;
                    }
                    catch (Exception ex)
                    {
                        // Each failure overwrites error, so the caller sees only the message from
                        // the last source tried.
                        error = file.Url + "：" + ex.Message;
                        Diag.Log("UpdateService：第 " + attempt + " 次下载失败 " + error);
                    }
                }
            }
            return null;
        }

        /// <summary>已下载且校验一致的安装包路径；没有则返回 null。</summary>
        public static string FindCachedInstaller(UpdateInfo info)
        {
            if (info == null || info.Files == null) return null;
            foreach (UpdateFile file in info.Files)
            {
                string path = InstallerPath(info, file);
                // A cached file is trusted only when the feed gives a hash and the file matches
                // it.
                if (File.Exists(path) && !string.IsNullOrEmpty(file.Sha256) && HashMatches(path, file.Sha256)) return path;
            }
            return null;
        }

        /// <summary>
        /// The round-trip "o" format is parsed back in CheckInBackground with RoundtripKind.
        /// </summary>
        public static void MarkChecked() { SetState("checked", DateTime.UtcNow.ToString("o")); }

        public static void MarkNotified(string version) { SetState("notified", version); }

        public static void MarkSkipped(string version) { SetState("skipped", version); }

        /// <summary>启动后的后台检测：一天最多一次，同一版本只提示一次，跳过的版本不再提示。</summary>
        public static UpdateInfo CheckInBackground()
        {
            DateTime last;
            // A missing or unparsable timestamp lets the check run; within 24 hours of the last
            // successful check it returns without touching the network.
            if (DateTime.TryParse(GetState("checked"), null, System.Globalization.DateTimeStyles.RoundtripKind, out last)
                && DateTime.UtcNow - last < TimeSpan.FromDays(1)) return null;
            UpdateCheckResult result = Check();
            if (result == null || !result.Ok) return null;
            // Only a successful check is recorded, so a failed one is retried at the next startup.
            MarkChecked();
            if (!result.HasNew) return null;
            string version = result.Info.Version;
            // Versions are compared as exact strings with the values stored by MarkSkipped and
            // MarkNotified, so filtering depends on callers recording them.
            if (version == GetState("skipped") || version == GetState("notified")) return null;
            return result.Info;
        }

        internal static string GetState(string key)
        {
            string value;
            // A key that was never written gives null.
            return ReadState().TryGetValue(key, out value) ? value : null;
        }

        internal static void SetState(string key, string value)
        {
            lock (Sync)
            {
                // The whole file is read and rewritten, so other keys survive; a null value is
                // stored as an empty string.
                var state = ReadState();
                state[key] = value ?? string.Empty;
                var sb = new StringBuilder();
                foreach (var kv in state) sb.Append(kv.Key).Append('=').Append(kv.Value).AppendLine();
                try { File.WriteAllText(StatePath, sb.ToString(), Encoding.UTF8); }
                catch (Exception ex) { Diag.Log("UpdateService：写入 " + StatePath + " 失败：" + ex.Message); }
            }
        }

        private static string StatePath { get { return Path.Combine(AppPaths.ConfigDir, "update-state.txt"); } }

        private static Dictionary<string, string> ReadState()
        {
            var state = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                if (File.Exists(StatePath))
                {
                    foreach (string line in File.ReadAllLines(StatePath, Encoding.UTF8))
                    {
                        int eq = line.IndexOf('=');
                        // Splits at the first '=', so a value may itself contain '='; lines with
                        // no key are ignored, and a repeated key keeps its last value.
                        if (eq > 0) state[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            catch (Exception ex) { Diag.Log("UpdateService：读取 " + StatePath + " 失败：" + ex.Message); }
            return state;
        }

        private static WebResponse Open(string url)
        {
            // WebRequest.Create picks the handler from the URL scheme; the read timeout can only
            // be set when it is HTTP.
            var request = WebRequest.Create(url);
            request.Timeout = TimeoutMs;
            var http = request as HttpWebRequest;
            if (http != null) http.ReadWriteTimeout = TimeoutMs;
            return request.GetResponse();
        }

        private static string InstallerPath(UpdateInfo info, UpdateFile file)
        {
            // Only the URL path is used, so a query string is ignored; a path of /a/Setup.exe for
            // version 1.5.0 gives 1.5.0_Setup.exe, and a path ending in / falls back to the
            // default name.
            string name = Path.GetFileName(new Uri(file.Url).AbsolutePath);
            if (string.IsNullOrEmpty(name)) name = "GBTHelperSetup.exe";
            return Path.Combine(AppPaths.Join("update"), info.Version + "_" + name);
        }

        private static bool HashMatches(string path, string expected)
        {
            // An empty expected hash counts as a match.
            if (string.IsNullOrEmpty(expected)) return true;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                // BitConverter gives dash-separated uppercase hex; the dashes are removed and the
                // result is compared case-insensitively with the trimmed expected value.
                return string.Equals(BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty),
                    expected.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>匿名使用统计开关（设置窗口读写）；插件本身不上报任何内容。</summary>
    internal static class Telemetry
    {
        public static bool Enabled
        {
            // Any stored value other than "1", including no value at all, means off.
            get { return UpdateService.GetState("telemetry") == "1"; }
            set { UpdateService.SetState("telemetry", value ? "1" : "0"); }
        }
    }
}
