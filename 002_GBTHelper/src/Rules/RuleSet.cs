/*
 * Loads the rules file into rules, word lists and a format spec, and keeps per-rule enabled flags
 * in a separate state file. Load reads the embedded default and makes sure a user copy exists in
 * the config directory, replacing it when it still equals the last released default. It then
 * stores the current default beside that copy. Next it parses the user text, falling back to the
 * embedded text and then to an empty set. ParseInto also sets the process-wide GbtSpec.Current and
 * applies rule-enabled.txt. LoadEmbedded parses the default once and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    /// <summary>
    /// gbt_rules.yaml 的内存表示 + 加载器。
    ///
    /// 规则数据与检查引擎解耦：所有规则从数据文件进，引擎只负责「怎么检」，不再写死「检查什么」。
    ///
    /// 加载策略：
    ///   1. 内嵌资源是默认规则的来源；
    ///   2. 首次运行时把内嵌默认「释放」到用户配置目录下的 gbt_rules.yaml；
    ///   3. 之后读用户副本 —— 副本未被改动过时随新版内嵌默认自动更新。
    /// </summary>
    internal sealed class RuleSet
    {
        /// <summary>
        /// Serves both as the embedded resource name and as the user file name in the config
        /// directory.
        /// </summary>
        public const string FileName = "gbt_rules.yaml";

        /// <summary>用户目录里的「内嵌默认规则」副本文件名。</summary>
        public const string DefaultCopyName = "gbt_rules.default.yaml";

        // 规则启用/禁用状态：配置目录下的 rule-enabled.txt，每行 `规则ID=1` 或 `规则ID=0`。
        // 为什么不写进 yaml：规则文件会随新版内置默认被替换，若写进 yaml，用户禁用会被升级冲掉。
        // 状态文件由 SaveEnabledStates 写入；删除它=恢复各规则 yaml 默认。
        public static string EnabledStatePath
        {
            get
            {
                return Path.Combine(AppPaths.ConfigDir, "rule-enabled.txt");
            }
        }

        /// <summary>
        /// Keeps this value when the yaml has no non-null standard key.
        /// </summary>
        public string Standard = "GB/T 1.1-2020";
        /// <summary>
        /// Stays 1 unless version parses as an integer. For example, "2" sets 2 while "2.1" leaves
        /// 1.
        /// </summary>
        public int Version = 1;
        public string SourcePath = string.Empty;

        // 格式规格 ― gbt_rules.yaml 的「spec」段 + 内置标准值；槽位为空时用标准值补齐。
        public GbtSpec Spec = new GbtSpec();

        // 用户规则解析失败、已回退时为 true
        public bool ParseFailed;

        // 规则文件解析失败时的错误信息
        public string FailureMessage = string.Empty;

        /// <summary>
        /// Word lists by name from the wordlists section. Each value is a list of non-empty strings
        /// built during parsing.
        /// </summary>
        private readonly Dictionary<string, List<string>> _lists =
            new Dictionary<string, List<string>>(StringComparer.Ordinal);
        private readonly List<RuleDefinition> _rules = new List<RuleDefinition>();
        /// <summary>
        /// Lookup by id. With duplicate ids the later rule wins here, while both stay in _rules.
        /// </summary>
        private readonly Dictionary<string, RuleDefinition> _byId =
            new Dictionary<string, RuleDefinition>(StringComparer.Ordinal);

        /// <summary>内嵌默认规则的解析结果缓存（LoadEmbedded 用）。</summary>
        private static RuleSet _embeddedCache;

        /// <summary>全部规则（按文件顺序）。</summary>
        public IList<RuleDefinition> Rules
        {
            get
            {
                return _rules;
            }
        }

        /// <summary>
        /// Builds a new set and touches the disk on every call. Errors inside its try blocks are
        /// logged and lead to a fallback set instead of an exception.
        /// </summary>
        public static RuleSet Load()
        {
            var set = new RuleSet();

            // 1) 取内嵌默认
            string embedded = null;
            // If the resource cannot be read, embedded stays null and every step that writes or
            // compares the default is skipped.
            try { embedded = EmbeddedResources.ReadText(FileName); }
            catch (Exception ex) { Diag.Log("RuleSet：读取内嵌默认规则失败：" + ex.Message); }

            // 2) 确保用户目录有一份；用户的改动优先
            string userText = null;
            string userPath = UserRulePath;
            try
            {
                // On first run the default is released only if it was read. Without it, no user
                // file is created and the embedded text is used.
                if (!File.Exists(userPath))
                {
                    if (!string.IsNullOrEmpty(embedded))
                    {
                        File.WriteAllText(userPath, embedded, new System.Text.UTF8Encoding(false));
                        Diag.Log("RuleSet：已释放默认规则到 " + userPath);
                    }
                }
                else if (!string.IsNullOrEmpty(embedded) && IsUntouchedCopy(userPath, embedded))
                {
                    // 规则仍是出厂副本（与上一次释放的 gbt_rules.default.yaml 一致）、而本版内嵌默认已更新
                    // → 自动换成新版，免得新版规则永远到不了用户机器。
                    File.WriteAllText(userPath, embedded, new System.Text.UTF8Encoding(false));
                    Diag.Log("RuleSet：用户规则副本未被改动过，已更新为新版内置默认（" + userPath + "）");
                }

                // The file is read after any write above, so a freshly released or replaced copy
                // is what gets parsed. SourcePath equal to the user path is also what later lets
                // WarnIfBehindEmbedded run.
                if (File.Exists(userPath))
                {
                    userText = File.ReadAllText(userPath, System.Text.Encoding.UTF8);
                    set.SourcePath = userPath;
                }

                // 把内嵌默认另存一份，供「恢复默认」与人工比对
                if (!string.IsNullOrEmpty(embedded))
                {
                    // Rewritten on every load, after the IsUntouchedCopy check, so that check
                    // compares against the default released by the previous run. Example: run 1
                    // releases default A. Run 2 ships default B, finds the user file still equal
                    // to A, replaces it with B, and stores B here.
                    File.WriteAllText(Path.Combine(AppPaths.ConfigDir, DefaultCopyName),
                        embedded, new System.Text.UTF8Encoding(false));
                }
            }
            catch (Exception ex)
            {
                // An IO failure here leaves userText null, and the embedded text is used below.
                Diag.Log("RuleSet：读取用户规则失败，回退到内嵌默认规则：" + ex.Message);
            }

            // An empty user file is treated the same as a missing one.
            if (string.IsNullOrEmpty(userText))
            {
                userText = embedded;
                set.SourcePath = "（内嵌默认）";
            }

            // 3) 解析。用户规则被改坏时回退到内嵌默认。
            try
            {
                // ParseInto may already have added rules and lists before it throws. That is why
                // the fallback below starts from a new set instead of reusing this one.
                set.ParseInto(userText);
            }
            catch (Exception ex)
            {
                Diag.Log("RuleSet：规则文件解析失败，回退内嵌默认规则：" + ex);
                set = new RuleSet
                {
                    SourcePath = "（内嵌默认·用户规则损坏）",
                    ParseFailed = true,
                    FailureMessage = ex.Message,
                };
                // If embedded is null, MiniYaml.Parse fails on it, and the result is the unusable
                // set with no rules.
                try { set.ParseInto(embedded); }
                catch (Exception ex2)
                {
                    Diag.Log("RuleSet：内嵌默认规则也解析失败：" + ex2);
                    set = new RuleSet
                    {
                        SourcePath = "（规则不可用）",
                        ParseFailed = true,
                        FailureMessage = ex.Message + " / " + ex2.Message,
                    };
                }
            }

            // 4) 软迁移提示：用的是用户副本，且内置默认的规则条数与之不同
            set.WarnIfBehindEmbedded(embedded);

            return set;
        }

        /// <summary>只取内嵌默认规则（不读用户副本），解析一次后缓存。</summary>
        public static RuleSet LoadEmbedded()
        {
            // Only the first successful call parses. Later calls share the same instance, so a
            // change to its rules' Enabled flags is seen by every caller. If reading fails,
            // nothing is cached and the exception propagates.
            if (_embeddedCache != null) return _embeddedCache;
            var set = new RuleSet { SourcePath = "（内嵌默认）" };
            // ParseInto overwrites the global GbtSpec.Current. Saving it here and restoring it in
            // finally keeps loading the defaults from changing the spec in use.
            GbtSpec previousSpec = GbtSpec.Current;
            // ParseInto also applies rule-enabled.txt, so these cached defaults carry the user's
            // saved enabled flags from the moment they were parsed.
            try { set.ParseInto(EmbeddedResources.ReadText(FileName)); }
            finally { GbtSpec.Current = previousSpec; }
            _embeddedCache = set;
            return set;
        }

        /// <summary>从未被改动过 = 当前磁盘规则文件与上一次释放的内嵌默认副本相同，且与本版内嵌默认不同。</summary>
        private static bool IsUntouchedCopy(string path, string embedded)
        {
            // Returns true only when the disk copy differs from the current default yet equals the
            // previously released copy. A read error counts as edited, so the user file is left
            // alone.
            try
            {
                string existing = File.ReadAllText(path, System.Text.Encoding.UTF8);
                if (Normalize(existing) == Normalize(embedded)) return false; // 已是新版
                string releasedCopy = Path.Combine(AppPaths.ConfigDir, DefaultCopyName);
                // Without a released copy nothing shows the file is unedited, so it is kept.
                if (!File.Exists(releasedCopy)) return false;
                return Normalize(File.ReadAllText(releasedCopy, System.Text.Encoding.UTF8))
                       == Normalize(existing);
            }
            catch (Exception ex)
            {
                Diag.Log("RuleSet：判断用户规则副本是否被改动失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps CRLF versus LF, and whitespace at either end, from affecting the comparisons. A
        /// lone CR is not converted.
        /// </summary>
        private static string Normalize(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\n").Trim();
        }

        /// <summary>
        /// 引擎用的是用户副本 → 拿内嵌默认比对规则条数，
        /// 不一致就写一行日志提示（不改用户文件、不清状态；用户可点「恢复内置默认规则」）。
        /// </summary>
        private void WarnIfBehindEmbedded(string embedded)
        {
            if (string.IsNullOrEmpty(embedded)) return;
            // Runs only when the rules came from the user file. The fallback paths set other
            // SourcePath labels, so they skip this.
            if (!string.Equals(SourcePath, UserRulePath, StringComparison.Ordinal)) return;
            try
            {
                var root = MiniYaml.Parse(embedded);
                object node;
                if (!root.TryGetValue("rules", out node)) return;
                var em = node as List<object>;
                if (em == null) return;
                // Counts every mapping item under rules, whereas _rules keeps only items that have
                // both an id and a check.
                int count = 0;
                foreach (object o in em)
                {
                    if (o is Dictionary<string, object>) count++;
                }
                if (count != _rules.Count)
                {
                    Diag.Log(string.Format(
                        "RuleSet：提示 —— 生效规则 {0} 条，内置默认已更新为 {1} 条。"
                        + "规则文件保留了你的改动；如需采用新版，请在「设置」中点「恢复内置默认规则」。",
                        _rules.Count, count));
                }
            }
            catch (Exception ex)
            {
                Diag.Log("RuleSet：比对内置默认规则失败：" + ex.Message);
            }
        }

        /// <summary>用户配置目录下的规则文件路径。</summary>
        public static string UserRulePath
        {
            get
            {
                return Path.Combine(AppPaths.ConfigDir, FileName);
            }
        }

        // ============================================================
        // 解析
        // ============================================================

        private void ParseInto(string yaml)
        {
            // Keys absent from the yaml leave the field defaults in place.
            Dictionary<string, object> root = MiniYaml.Parse(yaml);

            object n;
            if (root.TryGetValue("standard", out n) && n != null)
                Standard = Convert.ToString(n, CultureInfo.InvariantCulture);

            // ---- 格式规格（spec 段；缺什么用内置标准值补齐）----
            object specNode;
            if (root.TryGetValue("spec", out specNode) && specNode != null)
            {
                var missing = new List<string>();
                Spec = GbtSpec.FromYaml(specNode as Dictionary<string, object>, missing);
                if (missing.Count > 0)
                    Diag.Log("RuleSet：gbt_rules.yaml 的 spec 段缺少 "
                        + missing.Count + " 项（已用内置标准值）：" + string.Join("、", missing.ToArray()));
            }
            else
            {
                Diag.Log("RuleSet：gbt_rules.yaml 没有 spec 段，格式规格全部使用内置标准值");
            }
            // Published globally even without a spec section. In that case it is the
            // default-constructed GbtSpec this set started with.
            GbtSpec.Current = Spec;

            int v;
            object ver;
            if (root.TryGetValue("version", out ver)
                && ver != null
                && int.TryParse(Convert.ToString(ver, CultureInfo.InvariantCulture), out v))
                Version = v;

            // For each word list, a sequence keeps its non-empty items as strings, a single scalar
            // becomes a one-item list, and null becomes an empty list. For example, "stop: [a, ,
            // b]" gives a and b.
            object wl;
            if (root.TryGetValue("wordlists", out wl))
            {
                var map = wl as Dictionary<string, object>;
                if (map != null)
                {
                    foreach (var kv in map)
                    {
                        var items = new List<string>();
                        var src = kv.Value as List<object>;
                        if (src != null)
                        {
                            foreach (object item in src)
                            {
                                string s = Convert.ToString(item, CultureInfo.InvariantCulture);
                                if (!string.IsNullOrEmpty(s)) items.Add(s);
                            }
                        }
                        else if (kv.Value != null)
                        {
                            items.Add(Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                        }
                        _lists[kv.Key] = items;
                    }
                }
            }

            object ruleNode;
            // Without a rules sequence, parsing ends here and skips both the enabled overrides and
            // the load log line.
            if (!root.TryGetValue("rules", out ruleNode)) return;
            var list = ruleNode as List<object>;
            if (list == null) return;

            foreach (object o in list)
            {
                var rd = o as Dictionary<string, object>;
                if (rd == null) continue;
                var rule = new RuleDefinition
                {
                    Id = Str(rd, "id"),
                    Title = Str(rd, "title"),
                    Standard = Str(rd, "standard"),
                    Message = Str(rd, "message"),
                    Reason = Str(rd, "reason"),
                    Scope = DefaultIfEmpty(Str(rd, "scope"), "any"),
                    Check = Str(rd, "check"),
                    Fix = Str(rd, "fix"),
                    Severity = ParseSeverity(Str(rd, "severity")),
                    Decision = ParseDecision(Str(rd, "decision")),
                    Category = ParseCategory(Str(rd, "category")),
                    Enabled = ParseEnabled(rd),
                };
                // An item lacking an id or a check is dropped without a log entry.
                if (rule.Id.Length == 0 || rule.Check.Length == 0) continue;
                // Extra starts empty for each rule, so every key of the node is copied, including
                // keys already mapped to fields.
                foreach (var kv in rd)
                {
                    if (!rule.Extra.ContainsKey(kv.Key)) rule.Extra[kv.Key] = kv.Value;
                }
                _rules.Add(rule);
                _byId[rule.Id] = rule;
            }
            ApplyEnabledOverrides();
            Diag.Log(string.Format("RuleSet：已加载 {0} 条规则、{1} 组词表（来源 {2}）",
                _rules.Count, _lists.Count, SourcePath));
        }

        /// <summary>
        /// A missing, null or empty value means enabled. Only 0, false, no or off disable, compared
        /// trimmed and case-insensitively, so a value such as "maybe" leaves the rule enabled.
        /// </summary>
        private static bool ParseEnabled(Dictionary<string, object> node)
        {
            object n;
            if (!node.TryGetValue("enabled", out n) || n == null) return true;
            string b = Convert.ToString(n, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(b)) return true;
            b = b.Trim();
            return !(b == "0"
                || b.Equals("false", StringComparison.OrdinalIgnoreCase)
                || b.Equals("no", StringComparison.OrdinalIgnoreCase)
                || b.Equals("off", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>读取用户写入的规则启用覆盖；状态文件缺失 ⇒ 全部按 yaml 内默认。</summary>
        private void ApplyEnabledOverrides()
        {
            // Lines without '=', or with '=' first, are skipped, and ids not in this set are
            // ignored. A later line for the same id wins. Only 1 or true enables, so "id=yes"
            // disables, unlike the yaml enabled key.
            try
            {
                string path = EnabledStatePath;
                if (!File.Exists(path)) return;
                string[] lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                foreach (string raw in lines)
                {
                    int eq = raw.IndexOf('=');
                    if (eq <= 0) continue;
                    string id = raw.Substring(0, eq).Trim();
                    string val = raw.Substring(eq + 1).Trim();
                    if (id.Length == 0) continue;
                    RuleDefinition r;
                    if (!_byId.TryGetValue(id, out r)) continue;
                    r.Enabled = (val == "1" || val.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                Diag.Log("RuleSet：读取规则启用状态失败：" + ex.Message);
            }
        }

        /// <summary>把当前全部规则的启用状态写入 rule-enabled.txt（id=1/0 每行一条）。</summary>
        public bool SaveEnabledStates()
        {
            // Rewrites the whole file from the current rules, so entries for ids not in this set
            // are dropped. The next ParseInto applies these values over the yaml defaults.
            try
            {
                string body = string.Empty;
                foreach (RuleDefinition r in _rules)
                {
                    body += r.Id + "=" + (r.Enabled ? "1" : "0") + "\r\n";
                }
                File.WriteAllText(EnabledStatePath, body, new System.Text.UTF8Encoding(false));
                Diag.Log("RuleSet：已保存 " + _rules.Count + " 条规则的启用状态 → " + EnabledStatePath);
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("RuleSet：保存规则启用状态失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>按名取词表；不存在时返回空表。</summary>
        public List<string> List(string name)
        {
            // Returns the stored list itself, so a caller that modifies it changes this set. An
            // unknown name gets a new empty list on each call.
            List<string> items;
            if (!_lists.TryGetValue(name, out items)) return new List<string>();
            return items;
        }

        /// <summary>按 ID 找规则。</summary>
        public RuleDefinition Find(string id)
        {
            // Returns null for an unknown id. A null id makes the dictionary lookup throw
            // ArgumentNullException.
            RuleDefinition r;
            if (!_byId.TryGetValue(id, out r)) return null;
            return r;
        }

        /// <summary>
        /// A missing or null key gives an empty string. Any other value is converted with the
        /// invariant culture and trimmed.
        /// </summary>
        private static string Str(Dictionary<string, object> node, string key)
        {
            object v;
            if (!node.TryGetValue(key, out v) || v == null) return string.Empty;
            return Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
        }

        private static string DefaultIfEmpty(string value, string fallback)
        {
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Matches case-insensitively. Empty or unknown text gives Warning, the same as the
        /// RuleDefinition default.
        /// </summary>
        private static Severity ParseSeverity(string value)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "error": return Severity.Error;
                case "info": return Severity.Info;
                default: return Severity.Warning;
            }
        }

        /// <summary>
        /// Needs the exact underscore spellings, in any letter case. Anything else, including empty
        /// text, gives ReportOnly.
        /// </summary>
        private static Decision ParseDecision(string value)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "auto_fix": return Decision.AutoFix;
                case "ask_user": return Decision.AskUser;
                default: return Decision.ReportOnly;
            }
        }

        /// <summary>
        /// Unknown or empty text gives Wording.
        /// </summary>
        private static RuleCategory ParseCategory(string value)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "format": return RuleCategory.Format;
                case "structure": return RuleCategory.Structure;
                default: return RuleCategory.Wording;
            }
        }
    }
}
