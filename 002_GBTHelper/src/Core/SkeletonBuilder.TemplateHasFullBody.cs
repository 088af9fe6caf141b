/*
 * Checks whether an open Word document already holds a full skeleton template body, and fills its
 * publish and implementation date content controls with today's date. TemplateHasFullBody needs a
 * table of contents, a front-matter heading located through WordBridge.FindParagraph, and
 * HasBodyChapters. PrefillTemplateDates selects date controls by tag and returns how many it
 * actually rewrote.
 */
using System;
using System.Globalization;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        // 模板对照：模板需带目次域，且本文已有前言、引言标题与正文章节。
        private static bool TemplateHasFullBody(dynamic doc)
        {
            try
            {
                // If the COM read throws, the document is logged and treated as having no
                // template.
                int tocCount = (int)doc.TablesOfContents.Count;
                if (tocCount <= 0) return false; // 没有目次域就不像骨架模板
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：读目次域失败，按旧流程处理 —— " + ex.Message);
                return false;
            }
            // 本文里找不到前言、引言标题就视为没有骨架
            if (WordBridge.FindParagraph(doc, "GBalritro_前言、引言标题", null) <= 0) return false;
            return HasBodyChapters(doc);
        }
        // 把模板中发布、实施日期控件预填为今日
        private static int PrefillTemplateDates(dynamic doc)
        {
            int written = 0;
            // Invariant culture keeps this text the same under any system locale.
            string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            try
            {
                dynamic controls = doc.ContentControls;
                int n = (int)controls.Count;
                // Word collections are 1-based, so the loop runs from 1 through Count.
                for (int i = 1; i <= n; i++)
                {
                    dynamic cc = controls[i];
                    string tag;
                    try { tag = Convert.ToString(cc.Tag) ?? string.Empty; } catch { continue; }
                    // Tags match by case-insensitive substring, so any tag containing one of these
                    // keys qualifies.
                    if (tag.IndexOf("DatePublish", StringComparison.OrdinalIgnoreCase) >= 0
                        || tag.IndexOf("DateImplement", StringComparison.OrdinalIgnoreCase) >= 0
                        || tag.IndexOf("PublishDate", StringComparison.OrdinalIgnoreCase) >= 0
                        || tag.IndexOf("ImplDate", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string cur;
                        try { cur = Convert.ToString(cc.Range.Text) ?? string.Empty; } catch { continue; }
                        // Controls already showing today are skipped, so written counts only real
                        // writes.
                        if (cur.IndexOf(today, StringComparison.Ordinal) >= 0) continue; // 已是今日
                        try { cc.Range.Text = today; written++; }
                        catch (Exception wex) { Diag.Log("SkeletonBuilder：日期控件 " + tag + " 预填失败：" + wex.Message); }
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：预填日期失败 —— " + ex.Message);
            }
            // Returns 0 if the control collection cannot be read.
            return written;
        }
    }
}
