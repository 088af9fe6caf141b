/*
 * Holds the rule set and the latest check report. The rule set is loaded on first read and
 * replaced by ReloadRules, and the report is turned into a summary text.
 */
using GBTHelper.Rules;

namespace GBTHelper.Core
{
    /// <summary>规则集与最近一次检查结果；同一时刻只放一份，重新体检会覆盖。</summary>
    internal static class AppState
    {
        private static RuleSet _rules;
        /// <summary>
        /// Null until the first check runs. Each later check replaces it wholesale.
        /// </summary>
        public static CheckReport LastReport;
        public static bool Busy;

        public static RuleSet Rules
        {
            get
            {
                if (_rules == null)
                {
                    _rules = RuleSet.Load();
                }
                return _rules;
            }
        }

        /// <summary>
        /// Replaces the cached rules even if they were never loaded, so the next Rules read sees
        /// the new set.
        /// </summary>
        public static void ReloadRules()
        {
            _rules = RuleSet.Load();
        }

        public static string LastReportSummary()
        {
            // With no report yet, a fixed message is returned instead of counts.
            if (LastReport == null)
            {
                return "尚未执行全文体检。";
            }
            return string.Format("上次体检：{0}\r\n时间：{1}\r\n共发现 {2} 个问题（严重 {3} / 警告 {4} / 提示 {5}）",
                LastReport.FileName,
                LastReport.StartedAt.ToString("yyyy-MM-dd HH:mm:ss"),
                LastReport.Issues.Count,
                LastReport.CountOf(Severity.Error),
                LastReport.CountOf(Severity.Warning),
                LastReport.CountOf(Severity.Info));
        }
    }
}
