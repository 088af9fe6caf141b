/*
 * Describes one reported problem, which is one row of the report. It copies the rule's text
 * alongside where the problem is, the excerpt, the offered options and the fix state. Three
 * properties turn enum values and state into the labels the report shows.
 */
namespace GBTHelper.Rules
{
    /// <summary>一条检查问题 ― 报告视图的一行。</summary>
    internal sealed class Issue
    {
        public string RuleId = string.Empty;
        public string Title = string.Empty;
        public string Standard = string.Empty;
        public string Message = string.Empty;
        public string Reason = string.Empty;
        public string Suggest = string.Empty;
        public Severity Severity = Severity.Warning;
        public Decision Decision = Decision.ReportOnly;
        public RuleCategory Category;
        public string ClauseId = string.Empty;
        public int ParagraphNumber;     // 1-based
        public int ParagraphIndex;      // 0-based
        public string LocationLabel = string.Empty;
        public string Excerpt = string.Empty;
        public bool IsInsert;
        public string[] Options = new string[0];
        public object Payload;
        public string FixNote = string.Empty;
        public bool Fixed;
        public string UserChoice = string.Empty;

        /// <summary>
        /// Any Severity other than Error or Warning falls to the last label. Info is one such
        /// value.
        /// </summary>
        public string SeverityLabel
        {
            get
            {
                switch (Severity)
                {
                    case Severity.Error: return "严重";
                    case Severity.Warning: return "警告";
                    default: return "提示";
                }
            }
        }

        /// <summary>
        /// Any Decision other than AutoFix or AskUser, which includes ReportOnly, gets the last
        /// label.
        /// </summary>
        public string DecisionLabel
        {
            get
            {
                switch (Decision)
                {
                    case Decision.AutoFix: return "自动修复";
                    case Decision.AskUser: return "待确认";
                    default: return "仅报告";
                }
            }
        }

        /// <summary>
        /// Checks in priority order. A fixed issue reads as fixed even when UserChoice is set. A
        /// non-empty UserChoice outranks the decision. Only an issue that is neither fixed nor
        /// answered looks at Decision: ReportOnly gives the manual-handling label, and AutoFix or
        /// AskUser give the generic pending one.
        /// </summary>
        public string StatusLabel
        {
            get
            {
                if (Fixed) return "已修复";
                if (!string.IsNullOrEmpty(UserChoice)) return "已确认";
                return (Decision == Decision.ReportOnly) ? "待人工处理" : "待处理";
            }
        }
    }
}
