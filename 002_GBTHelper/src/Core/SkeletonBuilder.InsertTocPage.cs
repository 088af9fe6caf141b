/*
 * Each method adds one front-matter page. It returns true early if AlreadyExists finds the page's
 * heading style; otherwise it builds a list of (text, style) ParagraphSeed entries, inserts them
 * in one call before the anchor from AnchorForRank, and puts breaks at both ends of the new block.
 * The contents page then also calls InsertTocField, and its message says whether that succeeded.
 * Failure is reported only when InsertBlockBefore returns zero or less.
 */
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// 在封面与正文之间插入可调部分：目录页与前言页。
    ///
    /// ── 目录页：标题段「目次」+ 占位段 __GBTHELPER_TOC__，并插入真实的目录域。
    /// ── 前言页：标题段「前言」+ ForewordLines 中的各段正文。
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 在封面之后、文档其余内容之前插入「目次」页（标题段 + 占位段）。
        ///
        /// 用 <see cref="WordBridge.InsertBlockBefore"/> 把一批带样式的段落一次性写到指定锚点之前，先
        /// 定位锚点，再把目次页作为一块插入。
        /// </summary>
        private static bool InsertTocPage(dynamic doc, out string message)
        {
            // Because the existing-heading check returns true with AlreadyExists' message, repeat
            // runs leave the document unchanged and still count as success.
            if (AlreadyExists(doc, "GBalritro_目录标题", "目次页", out message))
            {
                return true;
            }

            var block = new List<ParagraphSeed>
            {
                new ParagraphSeed("目次", "GBalritro_目录标题"),
                new ParagraphSeed(TocToken, "GBalritro_标准正文"),
            };

            int anchor = AnchorForRank(doc, 1);
            int inserted = WordBridge.InsertBlockBefore(doc, anchor, block);
            if (inserted <= 0)
            {
                message = "目次页插入失败。";
                return false;
            }

            BreakBeforeIfNeeded(doc, anchor);          // 目次标题段落之前（与封面分隔）
            // With anchor 5 and two seeds inserted, this second break goes at position 7, just
            // after the new block.
            BreakBeforeIfNeeded(doc, anchor + inserted); // 目次占位段落之后（与前言页分隔）

            // The local report is only read back for TocFieldInserted and is not passed out.
            var report = new SkeletonReport();
            InsertTocField(doc, report);

            message = "已在封面之后生成目次页" + (report.TocFieldInserted ? "，并插入了真实的目录域（右键「更新域」即可刷新页码）。"
                                                                    : "。目录域插入失败，可手工插入目录或在「引用 — 目录」里生成。");
            return true;
        }

        /// <summary>
        /// 在目次页之后、正文之前插入「前言」页（标题段 + ForewordLines 中带样式的正文段）。
        /// </summary>
        private static bool InsertForewordPage(dynamic doc, out string message)
        {
            if (AlreadyExists(doc, "GBalritro_前言、引言标题", "前言页", out message))
            {
                return true;
            }

            var block = new List<ParagraphSeed>();
            block.Add(new ParagraphSeed("前言", "GBalritro_前言、引言标题"));
            foreach (string line in ForewordLines)
            {
                block.Add(new ParagraphSeed(line, "GBalritro_标准正文"));
            }

            // Rank 2 is used where the contents page used rank 1.
            int anchor = AnchorForRank(doc, 2);
            int inserted = WordBridge.InsertBlockBefore(doc, anchor, block);
            if (inserted <= 0)
            {
                message = "前言页插入失败。";
                return false;
            }

            BreakBeforeIfNeeded(doc, anchor);          // 前言标题段落之前（与目次页分隔）
            BreakBeforeIfNeeded(doc, anchor + inserted); // 前言正文块之后（与正文分隔）

            // The count includes the heading, so it is one more than ForewordLines.
            message = "已在目次之后生成前言页（" + inserted + " 行，含专利声明、提出/归口单位、起草单位与起草人）。";
            return true;
        }
    }
}
