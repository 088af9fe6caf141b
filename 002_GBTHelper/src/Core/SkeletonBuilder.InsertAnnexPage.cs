/*
 * Adds an empty annex page to a Word document, placed before the bibliography heading or at the
 * end if none is found. It finds the heading by style, then by text, and inserts or appends two
 * empty paragraphs for the annex marker and the body. The marker paragraph then gets automatic
 * numbering, the normative heading and a page break if needed. The number text Word generated is
 * read back for the status message.
 */
using System;
using System.Collections.Generic;
using GBTHelper.Core;

namespace GBTHelper.Core
{
    /// <summary>骨架生成核心辅助。</summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>附录页插入：附录标识、（规范性）、附录名称、正文。
        /// 优先把附录页插在参考文献段落之前，参考文献段落未找到时回退到文末。</summary>
        private static bool InsertAnnexPage(dynamic doc, out string message)
        {
          // 附录页插在参考文献段落之前（GBalritro_参考文献标题），找不到样式时按文本查找。
          int anchor = FindParagraphByStyleName(doc, "GBalritro_参考文献标题");
          // A result of zero or less means not found, so the text search runs only when the style
          // search fails.
          if (anchor <= 0) anchor = WordBridge.FindParagraphByText(doc, "参考文献");

          var seeds = new List<ParagraphSeed>
          {
            new ParagraphSeed(string.Empty, "GBalritro_附录标识"),
            new ParagraphSeed(string.Empty, "GBalritro_标准正文")
          };

          int insertedAnchor;
          int annexTitleIndex = -1;
          if (anchor > 0)
          {
            insertedAnchor = WordBridge.InsertBlockBefore(doc, anchor, seeds);
            annexTitleIndex = anchor; // 插入后 anchor 处即附录标识段落
          }
          else
          {
            annexTitleIndex = WordBridge.AppendParagraph(doc, string.Empty, "GBalritro_附录标识");
            if (annexTitleIndex <= 0) { message = "附录页插入失败。"; return false; }
            WordBridge.AppendParagraph(doc, string.Empty, "GBalritro_标准正文");
            // The append path does not use the seeds; setting the count (2) only lets the check
            // below pass.
            insertedAnchor = seeds.Count;
          }
          // In the insert path, a non-positive result from InsertBlockBefore is reported as
          // failure.
          if (insertedAnchor <= 0) { message = "附录页插入失败。"; return false; }

          // 挂真正的编号列表（不是手打文本），删除/新增附录后 Word 自动重排。
          // 应用顺序：先编号，再规范性占位与标题，最后按需分页。
          EnsureAutoNumber(doc, annexTitleIndex, "附录 A");
          WordBridge.BuildAnnexHeading(doc, annexTitleIndex, "（规范性）", FillMark);
          BreakBeforeIfNeeded(doc, annexTitleIndex);

          string annexLetter = string.Empty;
          try
          {
            // ListString is the number text Word rendered for this paragraph; if it can't be read,
            // the message simply leaves out the letter.
            annexLetter = (string)Convert.ToString(doc.Paragraphs[annexTitleIndex].Range.ListFormat.ListString) ?? string.Empty;
            annexLetter = annexLetter.Trim();
          }
          catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder.cs 附录页取实际字母]：" + ex.Message); }

          message = "已生成附录页" + (annexLetter.Length > 0 ? "「" + annexLetter + "」" : string.Empty) + "（编号由样式自动生成）、（规范性）、附录名称与附录正文。资料性附录请把「（规范性）」改成「（资料性）」。";
          return true;
        }

        /// <summary>按样式名查段落。</summary>
        private static int FindParagraphByStyleName(dynamic doc, string styleName)
        {
          // Delegates to WordBridge, which returns the paragraph index.
          return WordBridge.FindParagraphByStyleName(doc, styleName);
        }
    }
}
