/*
 * Fills the cover content controls of a Word document with fixed sample values for a simulated
 * run, then replaces the body placeholder with a sample unit name. FillCover walks the document's
 * content controls and skips date controls. For each remaining control it asks CoverValueByTitle
 * for a value based on the tag and title. It writes only non-null results and records a count or
 * the errors in the shared log.
 */
using System;
using System.Linq;
using System.Text;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 模拟用户操作：按插入向导步骤生成文档，并对输出做校验。
    /// </summary>
    internal static partial class UserSimulator
    {
        /// <summary>封面内容控件写入（日期控件跳过，保持预填）。</summary>
        private static void FillCover(dynamic doc, StringBuilder log)
        {
            // If enumeration fails, the error is logged and the body placeholder replacement below
            // still runs.
            try
            {
                dynamic ccs = doc.ContentControls;
                // Word collections are 1-based, so the count is read once and the loop runs from 1
                // to n.
                int n = Convert.ToInt32((object)ccs.Count);
                int filled = 0;
                for (int i = 1; i <= n; i++)
                {
                    // A failure on one control is logged, and the loop moves on to the next
                    // control.
                    try
                    {
                        dynamic c = ccs[i];
                        string tag = Convert.ToString((object)c.Tag) ?? string.Empty;
                        string title = Convert.ToString((object)c.Title) ?? string.Empty;
                        if (WordBridge.IsDateControlTag(tag)) continue;
                        string cur = string.Empty;
                        // If reading the current text fails, cur stays empty, and
                        // CoverValueByTitle treats the control as blank.
                        try { cur = Convert.ToString((object)c.Range.Text) ?? string.Empty; } catch (Exception ex) { Diag.Log("静默忽略 [UserSimulator.cs:260 Convert.ToString(c.Range.Text) ?? string.Empty 失败]：" + ex.Message); }

                        string val = CoverValueByTitle(title, tag, cur);
                        // Null means either no rule matched or the 文字1 control already holds real
                        // text, so the control is left untouched and not counted.
                        if (val == null) continue;
                        c.Range.Text = val;
                        filled++;
                    }
                    catch (Exception ex) { log.AppendLine("   封面控件写入异常：" + ex.Message); }
                }
                log.AppendLine($"[2] 封面内容控件已填 {filled} 个（日期控件保持预填）。");
            }
            catch (Exception ex)
            {
                log.AppendLine("[2] 封面控件枚举失败：" + ex.Message);
            }

            // 正文占位符 ××× 替换为单位名称
            using (WordBridge.EditGate(doc))
                FindReplace(doc, "×××", "示例科技有限公司");
        }

        /// <summary>
        /// Rules are checked in order and the first match wins, so a tag ending in NSTD_CODE_F gets
        /// "0001" even if its title contains 名称.
        /// </summary>
        private static string CoverValueByTitle(string title, string tag, string current)
        {
            // 国标号/年份：写入示例值
            if (tag.EndsWith("NSTD_CODE_F", StringComparison.Ordinal)) return "0001";
            if (tag.EndsWith("NSTD_CODE_B", StringComparison.Ordinal)) return "2026";
            if (tag.EndsWith("文字1", StringComparison.Ordinal))
            {
                string cur = (current ?? string.Empty).Trim();
                bool ph = cur.Length > 0;
                // ph is true only for non-empty text made entirely of 'X': "XXX" or "" gives "SL",
                // while "AB" gives null.
                foreach (char ch in cur) if (ch != 'X') { ph = false; break; }
                return (cur.Length == 0 || ph) ? "SL" : null;
            }

            // 名称：中文 / English
            if (title.IndexOf("英文", StringComparison.Ordinal) >= 0 || tag.IndexOf("EnglishName", StringComparison.OrdinalIgnoreCase) >= 0)
                return "Determination of choline chloride content in feeds — High performance liquid chromatography method for quantitative analysis";
            // The English rule above runs first, so a tag containing EnglishName never reaches
            // this case-insensitive Name match.
            if (title.IndexOf("名称", StringComparison.Ordinal) >= 0 || tag.IndexOf("Name", StringComparison.OrdinalIgnoreCase) >= 0)
                return "饲料中氯化胆碱含量的测定 高效液相色谱法";

            // 标准分类号 / ICS
            if (title.IndexOf("分类", StringComparison.Ordinal) >= 0 || tag.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0)
                return ((current ?? string.Empty).TrimStart().StartsWith("CCS", StringComparison.OrdinalIgnoreCase) ? "CCS " : string.Empty) + "B 46";
            // As with CCS, the prefix is kept only if the current text already starts with it:
            // "ICS 00" gives "ICS 65.120", and "" gives "65.120".
            if (title.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0)
                return ((current ?? string.Empty).TrimStart().StartsWith("ICS", StringComparison.OrdinalIgnoreCase) ? "ICS " : string.Empty) + "65.120";

            // 提出/归口/单位/起草人/机关
            if (title.IndexOf("提出", StringComparison.Ordinal) >= 0 || title.IndexOf("归口", StringComparison.Ordinal) >= 0 || tag.IndexOf("Proposer", StringComparison.OrdinalIgnoreCase) >= 0)
                return "示例科技有限公司";
            if (title.IndexOf("起草单位", StringComparison.Ordinal) >= 0 || tag.IndexOf("Drafter", StringComparison.OrdinalIgnoreCase) >= 0)
                return "示例科技有限公司、示例研究所";
            if (title.IndexOf("起草人", StringComparison.Ordinal) >= 0)
                return "张三、李四、王五";
            if (title.IndexOf("发布机关", StringComparison.Ordinal) >= 0 || tag.IndexOf("Publisher", StringComparison.OrdinalIgnoreCase) >= 0)
                return "示例科技有限公司";
            // With no matching rule, the control keeps its existing content.
            return null;
        }
    }
}
