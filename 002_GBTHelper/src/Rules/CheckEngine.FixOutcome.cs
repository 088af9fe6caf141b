/*
 * Records the result of one attempted fix: whether it was applied, a note, and where it happened.
 * Ok and Fail build outcomes that set only the flag and note. AddExtra collects further positive
 * paragraph numbers without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GBTHelper.Core;
using static GBTHelper.Core.WordBridge;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
    }

    internal sealed class FixOutcome
    {
        public bool Applied;
        public string Note = string.Empty;
        public object Document;
        public MarkKind Kind = MarkKind.Text;
        public int ParagraphNumber;
        public string BeforeText;
        public List<int> ExtraParagraphs;

        public static FixOutcome Ok(string note) { return new FixOutcome { Applied = true, Note = note }; }
        public static FixOutcome Fail(string note) { return new FixOutcome { Applied = false, Note = note }; }

        public void AddExtra(int paragraphNumber)
        {
            // Zero and negative numbers are dropped silently, so AddExtra(0) leaves the list
            // unchanged.
            if (paragraphNumber <= 0)
            {
                return;
            }
            // The list is created on first use, so it stays null when no extra paragraph was ever
            // added.
            if (ExtraParagraphs == null)
            {
                ExtraParagraphs = new List<int>();
            }
            if (!ExtraParagraphs.Contains(paragraphNumber))
            {
                ExtraParagraphs.Add(paragraphNumber);
            }
        }
    }
}
