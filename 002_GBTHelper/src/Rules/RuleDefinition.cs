/*
 * Holds one rule as read from the rules file. That covers its display text, its check and fix
 * strings, scope, severity, decision, category and enabled flag. Extra keeps every raw key of the
 * rule's node. Three properties map the enums to display labels.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Rules
{
    /// <summary>规则定义：对应 gbt_rules.yaml 的一条「rules」项。</summary>
    internal sealed class RuleDefinition
    {
        public string Id = string.Empty;
        public string Title = string.Empty;
        public string Standard = string.Empty;
        public string Message = string.Empty;
        public string Reason = string.Empty;
        /// <summary>
        /// Scope is "any" by default here, and RuleSet also substitutes "any" when the file gives
        /// an empty scope.
        /// </summary>
        public string Scope = "any";
        public string Check = string.Empty;
        public string Fix = string.Empty;
        public Severity Severity = Severity.Warning;
        public Decision Decision = Decision.ReportOnly;
        public RuleCategory Category;
        public bool Enabled = true;

        /// <summary>
        /// RuleSet fills this with every key of the rule's yaml map, including keys already copied
        /// into fields, so rule-specific settings can be read by key. Values are strings, lists,
        /// maps or null, exactly as MiniYaml produced them.
        /// </summary>
        public readonly Dictionary<string, object> Extra =
            new Dictionary<string, object>(StringComparer.Ordinal);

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
        /// Any category other than Format or Structure gets the last label. That includes the
        /// Wording value RuleSet assigns to unknown or empty text.
        /// </summary>
        public string CategoryLabel
        {
            get
            {
                switch (Category)
                {
                    case RuleCategory.Format: return "格式";
                    case RuleCategory.Structure: return "结构";
                    default: return "表述";
                }
            }
        }
    }
}
