/*
 * Builds sample content in the host document and decides where the term entries go. BuildBody
 * inserts a fixed sequence of styled headings, body paragraphs and dash list items before a
 * 1-based paragraph index. It then inserts three term entries, either right after the chapter
 * heading containing the term text or after the inserted body. FindChapterHeading finds that
 * position by scanning only chapter-heading-styled paragraphs, while FindParagraph scans every
 * paragraph. Both lookups return 0 on no match or on any exception, and BuildBody treats 0 as the
 * cue to fall back.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 模拟用户真实路径：在宿主文档中按样式逐段插入夹具正文与术语条，
    /// 术语条的插入点按「术语」章标题定位，找不到时落在已插入正文之后。
    /// </summary>
    internal static partial class UserSimulator
    {
        private static int BuildBody(dynamic doc, int anchor, System.Text.StringBuilder log)
        {
            int inserted = 0;
            int a = anchor;
            // The cursor advances only when an insert succeeds, so later paragraphs land after
            // earlier ones and a failed insert leaves no gap; inserted counts successes only.
            System.Action<string, string> Push = (style, text) =>
            {
                if (WordBridge.InsertParagraphBefore(doc, a, text, style)) { inserted++; a++; }
            };
            Push("GBalritro_章标题", "技术要求");
            Push("GBalritro_标准正文", Para(11));
            Push("GBalritro_一级条标题", "一般要求");
            Push("GBalritro_标准正文", Para(12));
            Push("GBalritro_二级条标题", "外观与性状");
            Push("GBalritro_标准正文", Para(13));
            Push("GBalritro_二级条标题", "理化指标");
            Push("GBalritro_标准正文", Para(14));
            Push("GBalritro_三级条标题", "氯化胆碱含量");
            Push("GBalritro_标准正文", Para(15));
            Push("GBalritro_破折号列项", "外观应为淡黄色至黄色、澄清透明的液体；");
            Push("GBalritro_破折号列项", "气味应具有本品特征性的胺样气味，无异味；");
            Push("GBalritro_破折号列项", "相对密度应在本标准规定的范围内，并附测定方法。");
            Push("GBalritro_章标题", "试验方法");
            Push("GBalritro_标准正文", Para(16));
            Push("GBalritro_一级条标题", "原理");
            Push("GBalritro_标准正文", Para(17));
            Push("GBalritro_一级条标题", "试剂和材料");
            Push("GBalritro_标准正文", Para(18));
            Push("GBalritro_章标题", "检验规则");
            Push("GBalritro_标准正文", Para(19));
            // 插入点按结构绑定：有「术语」章就紧跟其后，没有就落在已插入正文之后。
            int term = FindChapterHeading(doc, "术语");
            // Example: anchor 5 with all 21 body inserts succeeding leaves a at 26; with no term
            // heading the three entries go to 26, 27 and 28, and the method returns 24.
            int ta = term > 0 ? term + 1 : a;
            System.Action<string, string> PushT = (style, text) =>
            {
                if (WordBridge.InsertParagraphBefore(doc, ta, text, style)) { inserted++; ta++; }
            };
            PushT("GBalritro_术语条一", TermText(1));
            PushT("GBalritro_术语条一", TermText(2));
            PushT("GBalritro_术语条一", TermText(3));
            return inserted;
        }

        private static int FindParagraph(dynamic doc, string contains)
        {
            try
            {
                int n = (int)doc.Paragraphs.Count;
                // Paragraph indexes are 1-based, and the first paragraph whose text contains the
                // substring wins.
                for (int i = 1; i <= n; i++)
                {
                    string t = WordBridge.GetParagraphText(doc, i) ?? string.Empty;
                    if (t.IndexOf(contains, StringComparison.Ordinal) >= 0) return i;
                }
            }
            catch (Exception ex)
            {
        Diag.Log("静默忽略 [UserSimulator.cs:495 忽略：查找失败就返回 0，调用方会退化为新章]：" + ex.Message);
            }
            return 0;
        }

        /// <summary>插入点结构绑定：带给定样式的段落中文本含 contains 的那一个；
        /// 按样式过滤是为了不把章节交叉引用（正文里的「第 6 章」）当成章标题。
        /// 找不到返回 0，调用方退化为新章、不阻塞流程。</summary>
        private static int FindChapterHeading(dynamic doc, string contains)
        {
            try
            {
                int n = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= n; i++)
                {
                    string style = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    // The comparison is exact and ordinal, so a style name that differs only in
                    // case is skipped.
                    if (!string.Equals(style, "GBalritro_章标题",
                                       StringComparison.Ordinal))
                        continue;
                    string t = WordBridge.GetParagraphText(doc, i) ?? string.Empty;
                    if (t.IndexOf(contains, StringComparison.Ordinal) >= 0) return i;
                }
            }
            catch (Exception ex)
            {
        Diag.Log("静默忽略 [UserSimulator.cs:525 忽略：宿主不支持样式读取时退化为 0，调用方另有兜底]：" + ex.Message);
            }
            return 0;
        }
    }
}
