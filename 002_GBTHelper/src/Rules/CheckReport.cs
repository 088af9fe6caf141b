/*
 * Holds the result of one document check: which document, how many paragraphs, the issues and
 * warnings found, the standard used, and whether the run was cancelled. The two counters tally
 * issues by decision or by severity on demand.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Rules
{
    /// <summary>一次检查的完整结果（报告视图的数据源）。</summary>
    internal sealed class CheckReport
    {
        public string FileName = string.Empty;
        public string DocumentPath = string.Empty;
        public string DocumentName = string.Empty;
        public DateTime StartedAt = DateTime.Now;
        public int ParagraphCount;
        public readonly List<Issue> Issues = new List<Issue>();
        public readonly List<string> Warnings = new List<string>();
        public string StandardName = string.Empty;
        public string StandardNumber = string.Empty;
        public bool Cancelled;

        /// <summary>
        /// Scans Issues on every call, so the count always matches the current list. It returns 0
        /// when the list is empty.
        /// </summary>
        public int CountOf(Decision decision)
        {
            int n = 0;
            foreach (Issue i in Issues)
            {
                if (i.Decision == decision) n++;
            }
            return n;
        }

        public int CountOf(Severity severity)
        {
            int n = 0;
            foreach (Issue i in Issues)
            {
                if (i.Severity == severity) n++;
            }
            return n;
        }
    }
}
