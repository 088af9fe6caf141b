/*
 * Checks that refreshing the landscape headers clears a standard number that was just written into
 * the header of the last landscape section. It writes the text, calls
 * WordBridge.RefreshLandscapeHeaders, and then confirms the header is empty. It also checks that
 * the named vertical running-header box still exists on each blank page, and that neighbouring
 * vertical sections pass their own checks. Each failed check adds one to the count that is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>横排节诊断 + 修复（独立，不碰生命周期）。</summary>
    internal static partial class LandscapeLab
    {
        /// <summary>
        /// 先往横排节页眉写入横排标准号，再调 WordBridge.RefreshLandscapeHeaders，
        /// 检查刷新后横排页页眉已清空、无正文页的竖排书眉仍在、相邻竖排节无异常。
        /// </summary>
        private static int ProbeHorizontalHeader(dynamic doc, StringBuilder report)
        {
            int fails = 0;
            int hIdx = LastLandscapeSection(doc);
            // A section index of zero or below means no landscape section was found, so the probe
            // returns a single failure at once.
            if (hIdx <= 0) { Line(report, "  FAIL 找不到横排节"); return 1; }
            string refreshMsg = null;
            try
            {
                dynamic hf = doc.Sections[hIdx].Headers[1];
                // In Word, a header linked to the previous section shares its text, so it is
                // unlinked before writing to keep the previous section's header unchanged.
                hf.LinkToPrevious = false;
                hf = doc.Sections[hIdx].Headers[1];
                hf.Range.Text = "GB/T XXXXX—XXXX";
                Line(report, "  已在横排节 " + hIdx.ToString() + " 的页眉里写入横排标准号");
            }
            catch (Exception ex) { Line(report, "  FAIL 写横排页页眉失败：" + ex.Message); return 1; }

            try
            {
                WordBridge.RefreshLandscapeHeaders(doc, out refreshMsg);
                Line(report, "  刷新返回：" + (refreshMsg ?? "(无消息)"));
            }
            catch (Exception ex) { Line(report, "  FAIL 刷新抛异常：" + ex.Message); return fails + 1; }

            try
            {
                string text = Convert.ToString(doc.Sections[hIdx].Headers[1].Range.Text) ?? string.Empty;
                // Paragraph marks, cell marks and zero-width spaces are removed, so a header
                // holding only "\r" trims to "" and counts as cleared.
                text = text.Replace("\r", " ").Replace("\u0007", " ").Replace("\u200B", "").Trim();
                if (text.Length > 0)
                {
                    Line(report, "  FAIL 刷新后横排页页眉仍有内容「" + Shorten(text, 24) + "」—— 纸上还是两个标准号");
                    fails++;
                }
                else
                {
                    Line(report, "  横排页页眉已清空 ✓");
                }
            }
            catch (Exception ex) { Line(report, "  FAIL 读刷新后的横排页页眉失败：" + ex.Message); fails++; }

            List<int> pages = PagesOf(doc, hIdx);
            foreach (int page in pages)
            {
                // The box check applies only to pages without content.
                if (!PageHasContent(doc, page))
                {
                    string boxName = "GBTHelper横排书眉页码眉" + hIdx.ToString() + "p" + page.ToString();
                    if (!BoxExists(doc, boxName))
                    {
                        Line(report, "  FAIL 清页眉后右侧竖排书眉也没了：" + boxName);
                        fails++;
                    }
                }
            }

            // Failures found in the vertical neighbours are added to this probe's total.
            fails += CheckVerticalNeighbours(doc, report, "清横排页眉后");
            return fails;
        }
    }
}
