/*
 * Prepares a landscape section's headers and footers before pagination and forces Word to
 * repaginate. It first turns on a different first-page header for the section, then blanks each of
 * the section's own non-linked, non-blank header and footer stories as a fallback. Every failure
 * is logged through Diag.Log and swallowed, so neither method stops its caller.
 */
using System;

namespace GBTHelper.Core
{
    // Word 宿主侧的桥接方法：文档、节等 COM 对象一律按 dynamic 访问。
    internal static partial class WordBridge
    {
        // 横排节（如前置的封面节）的页眉页脚须在【分页之前】处理好，
        // 否则横排页会带上从模板拷来的页眉页脚内容。
        private static void PrepareLandscapeStories(dynamic section)
        {
            try
            {
                int secNo = 0;
                // secNo is used only in log messages; if Index cannot be read it stays 0.
                try { secNo = Convert.ToInt32(section.Index); }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:横排节号读取失败]：" + ex.Message); }

                // （1）首选：把该节设成"首页不同"，横排页读的是空的首页页眉。
                bool firstDiffOk = false;
                try
                {
                    dynamic dSec = section;
                    // -1 is the COM value for True in Word.
                    dSec.PageSetup.DifferentFirstPageHeaderFooter = -1;
                    firstDiffOk = true;
                    Diag.Log("WordBridge：横排节 " + secNo + " 已设为\"首页不同\"，改用空的首页页眉，横排页不会再出现横躺的标准号");
                }
                catch (Exception ex) { Diag.Log("WordBridge：横排节设\"首页不同\"失败（改走清空兜底）：" + ex.Message); }

                // （2）兜底：清掉横排节【自有的】页眉页脚内容，清掉之后横排页都显示为空。
                int purged = 0;
                // Types 1 to 3 are Word's primary, first-page and even-page kinds. Each is visited
                // as a header (part 0) and a footer (part 1), six stories in all.
                for (int type = 1; type <= 3; type++)
                {
                    for (int part = 0; part < 2; part++)
                    {
                        bool isHeader = part == 0;
                        try
                        {
                            dynamic hf = isHeader
                                ? section.Headers[type]
                                : section.Footers[type];
                            // 只清本节【非链接】的那份：链接到前一节的页眉页脚一清就会连前一节共享的内容一起清掉。
                            if (Convert.ToBoolean(hf.LinkToPrevious)) continue;
                            if (IsBlankStory(hf)) continue;
                            // Replaces the story's text with a single zero-width space, so the
                            // page shows nothing visible.
                            hf.Range.Text = "\u200B";
                            purged++;
                        }
                        catch (Exception ex)
                        {
                            // A failing story is logged and the loops continue with the next one.
                            Diag.Log("WordBridge：清横排节 " + secNo + " 第 " + type + " 份" + (isHeader ? "页眉" : "页脚") + "失败（忽略）：" + ex.Message);
                        }
                    }
                }
                if (purged > 0)
                    Diag.Log("WordBridge：横排节 " + secNo + " 清掉 " + purged + " 份自有的横排页眉页脚内容（首页不同=" + firstDiffOk + "）");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：处理横排节页眉页脚失败（不拦插入）：" + ex.Message);
            }
        }

        // 让 Word 按当前内容强制重排分页。
        private static void ForceRepaginate(dynamic doc, string tag)
        {
            // 失败时记日志，按当前分页继续。
            try { doc.Repaginate(); }
            catch (Exception ex) { Diag.Log("WordBridge：强制重排失败（" + tag + "，按当前分页继续）：" + ex.Message); }
        }
    }
}
