/*
 * Removes trimmable characters from the start and end of one paragraph while leaving inner spaces
 * alone, saving a rollback snapshot before any edit.
 */
using System;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Rules
{
    /// <summary>
    /// 自动修复引擎
    /// </summary>
    internal static partial class FixEngine
    {
        // -- 首尾多余空格（删"图片题注3)" 里那种尾巴上的空格）------------------
        //   只删首尾，绝不动中间的空格
        private static FixOutcome TrimSpace(dynamic doc, Issue issue)
        {
            int n = ResolveNumber(doc, issue, new Func<string, bool>(t => DocSnapshot.HasEdgeWhitespace(WordBridge.CleanParagraphText(t))));
            if (n < 0) return FixOutcome.Fail("未找到首尾带空格的段落。（段落号已对不上，请重新体检后再处理）");

            string clean = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, n));

            // trim 的语义与 DocSnapshot.HasEdgeWhitespace 对齐
            int lead = 0;
            while (lead < clean.Length && DocSnapshot.IsTrimmableEdge(clean[lead])) lead++;
            // Bounding trail by clean.Length - lead stops an all-space paragraph being counted
            // twice, so "  " gives lead 2 and trail 0.
            int trail = 0;
            while (trail < clean.Length - lead && DocSnapshot.IsTrimmableEdge(clean[clean.Length - 1 - trail])) trail++;
            if (lead == 0 && trail == 0) return FixOutcome.Fail("段落首尾没有多余空格。");

            // Taken before either deletion, so it holds the unedited paragraph.
            string rollback = Snapshot(doc, n);

            // 先删尾巴再删开头，避免位置计算混乱
            if (trail > 0)
            {
                dynamic range = doc.Paragraphs[n].Range;
                // Range includes the paragraph mark; after trimming it and collapsing to the end,
                // moving the start back by trail selects only the trailing run.
                range.MoveEnd(Word.WdUnits.wdCharacter, -1);     // 去掉段落标记
                range.Collapse(Word.WdCollapseDirection.wdCollapseEnd);
                range.MoveStart(Word.WdUnits.wdCharacter, -trail);
                range.Delete();
            }
            if (lead > 0)
            {
                // The range is fetched again because the previous range was deleted; the leading
                // offset from the paragraph start is unchanged by the tail deletion.
                dynamic range = doc.Paragraphs[n].Range;
                range.Collapse(Word.WdCollapseDirection.wdCollapseStart);
                range.MoveEnd(Word.WdUnits.wdCharacter, lead);
                range.Delete();
            }

            return Touched(FixOutcome.Ok("已删除首尾空格"), n, rollback);
        }
    }
}
