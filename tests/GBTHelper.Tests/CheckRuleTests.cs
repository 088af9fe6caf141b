/*
 * Runs CheckEngine with the embedded rule set on small documents built line by line and compares,
 * rule by rule, the paragraph numbers each rule reports. Check builds the document and returns the
 * engine's issues; Hits keeps one rule id and projects paragraph numbers. Each assertion therefore
 * pins both where a rule fires and, by the exact array, where it must stay silent. Clause supplies
 * a 范围 chapter with one body line and a 要求 heading, so lines a test appends start at paragraph 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GBTHelper.Rules;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>The rules the full check rests on, grouped by rule, each on a small document.</summary>
    public class CheckRuleTests : IDisposable
    {
        public void Dispose() { Ui.Run(Docs.CloseAll); }

        private static List<Issue> Check(params string[] lines)
        {
            return Ui.Run(() => CheckEngine.Run(Docs.New(lines), RuleSet.LoadEmbedded()).Issues);
        }

        private static int[] Hits(List<Issue> issues, string ruleId)
        {
            // The order follows the issue list, so the expected arrays assume issues come out in
            // paragraph order.
            return issues.Where(i => i.RuleId == ruleId).Select(i => i.ParagraphNumber).ToArray();
        }

        /// <summary>
        /// Concat copies these lines into a new array, so no test changes the shared prefix.
        /// </summary>
        private static readonly string[] Clause = { "章标题|范围", "|本文件规定了产品的要求。", "章标题|要求" };

        [Fact]
        public void ModalWordsAreFoundInClausesButNotInsideOtherWords()
        {
            List<Issue> issues = Check(Clause.Concat(new[] { "|设备必须接地。", "|产品不得有裂纹。", "|不得已时可以更换，连接应可靠。" }).ToArray());
            Assert.Equal(new[] { 4, 5 }, Hits(issues, "modal_word"));
        }

        [Fact]
        public void HalfWidthPunctuationIsFoundInChineseTextOnly()
        {
            List<Issue> issues = Check(Clause.Concat(new[] { "|温度为20℃,湿度为60%。", "|见 GB/T 1.1—2020，数值 1,000 kg。" }).ToArray());
            Assert.Equal(new[] { 4 }, Hits(issues, "halfwidth_punct"));
        }

        [Fact]
        public void HeadingLevelsMayNotSkipALevel()
        {
            // Paragraph 2 steps from chapter to first-level clause, which is allowed; paragraph 4
            // jumps from chapter to second-level, skipping one.
            List<Issue> issues = Check("章标题|范围", "一级条标题|总则", "章标题|要求", "二级条标题|温度");
            Assert.Equal(new[] { 4 }, Hits(issues, "heading_skip_level"));
        }

        [Fact]
        public void AChapterNumberOutOfSequenceIsFiledOnItsHeading()
        {
            List<Issue> issues = Ui.Run(() =>
            {
                Word.Document doc = Docs.New("章标题|范围", "章标题|术语和定义", "章标题|6　检验规则", "|正文。");
                // RemoveNumbers strips the automatic list number, leaving the typed 6 as the
                // heading's only number; it follows chapters 1 and 2, so the rule files the issue
                // on paragraph 3.
                doc.Paragraphs[3].Range.ListFormat.RemoveNumbers();
                return CheckEngine.Run(doc, RuleSet.LoadEmbedded()).Issues;
            });
            Assert.Equal(new[] { 3 }, Hits(issues, "chapter_number"));
        }

        [Fact]
        public void RequiredAndForbiddenSectionTitlesAreChecked()
        {
            List<Issue> issues = Check("章标题|摘要", "|本文件摘要。", "章标题|范围", "|本文件规定了要求。");
            // 摘要 is a forbidden chapter title and sits in paragraph 1.
            Assert.Equal(new[] { 1 }, Hits(issues, "forbidden_section"));
            string[] missing = issues.Where(i => i.RuleId == "required_section").Select(i => i.Message).ToArray();
            Assert.Contains(missing, m => m.Contains("规范性引用文件"));
            // 范围 is present, so it must not be reported missing, while 规范性引用文件 is absent and must
            // be.
            Assert.DoesNotContain(missing, m => m.Contains("范围"));
        }

        [Fact]
        public void VaguePromptsAndPlaceholdersAreReported()
        {
            List<Issue> issues = Check(Clause.Concat(new[] { "|其余要求详见第 3 章。", "|本文件由×××提出。" }).ToArray());
            // 详见 makes paragraph 4 a vague prompt; ××× leaves paragraph 5 with a placeholder.
            Assert.Equal(new[] { 4 }, Hits(issues, "vague_prompt"));
            Assert.Equal(new[] { 5 }, Hits(issues, "placeholder_left"));
        }

        [Fact]
        public void TrailingSpacesAreFoundButASectionBreakIsNotASpace()
        {
            List<Issue> issues = Ui.Run(() =>
            {
                Word.Document doc = Docs.New(Clause.Concat(new[] { "|尾部带空格。  ", "|分节前的段落。" }).ToArray());
                Word.Range end = doc.Paragraphs[5].Range;
                // 1 is wdCharacter and 0 is wdCollapseEnd: the range is pulled back off paragraph
                // 5's mark and collapsed to the end of its text, so the break lands right after
                // the text, where a trailing space would be.
                end.MoveEnd(1, -1);
                end.Collapse(0);
                end.InsertBreak(2); // wdSectionBreakNextPage
                return CheckEngine.Run(doc, RuleSet.LoadEmbedded()).Issues;
            });
            // Only paragraph 4's real spaces may count; the section break after paragraph 5 must
            // not.
            Assert.Equal(new[] { 4 }, Hits(issues, "trailing_space"));
        }

        [Fact]
        public void HeaderNumberAcceptsTheTemplatesNumberSlot()
        {
            Word.Document doc = Docs.Skeleton();
            // The skeleton's headers hold the template's number slot, which the rule must accept
            // as a header number.
            Assert.Empty(Ui.Run(() => Hits(CheckEngine.Run(doc, RuleSet.LoadEmbedded()).Issues, "header_number")));
            Ui.Run(() =>
            {
                // Clearing every header's text removes the number the rule looks for, so issues
                // must now appear.
                foreach (Word.Section s in doc.Sections) foreach (Word.HeaderFooter h in s.Headers) h.Range.Text = "";
                doc.Content.InsertParagraphAfter();   // the check reads the package again once the body changes
            });
            Assert.NotEmpty(Ui.Run(() => Hits(CheckEngine.Run(doc, RuleSet.LoadEmbedded()).Issues, "header_number")));
        }
    }
}
