/*
 * Finds styles in a Word document through late-bound COM calls, and maps clause-heading style
 * names to their annex counterparts. FindStyleByName first tries the Styles indexer by name, then
 * scans every style's localized name; IsCharacterStyle builds on it. COM failures are logged
 * through Diag.Log and turned into null or false instead of being thrown. AnnexVariantOf only
 * compares strings built from Prefix.
 */
using System;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 与 Word 文档交互的辅助方法（通过 dynamic 调用 Word 的 COM 对象）。
    /// </summary>
    internal static partial class WordBridge
    {

        // ---------------------------------------------------------------- 样式

        /// <summary>
        /// 找一个文档里已经存在的样式，兼容中文名和英文名。
        ///
        /// 先按名字直接取一次（最快），拿不到就把文档里所有样式枚举一遍，逐个比 NameLocal（不区分大小写）。
        /// 文档为空或名字为空时返回 null。</summary>
        private static dynamic? FindStyleByName(dynamic doc, string name)
        {
            if (doc == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                // If the indexer throws for an unknown name, the catch below logs it and control
                // falls through to the full scan.
                var found = doc.Styles[name];
                if (found != null)
                {
                    return found;
                }
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [Styles(name) 取不到，改为遍历]：" + ex.Message);
            }

            try
            {
                int n = (int)doc.Styles.Count;
                // Word collections are 1-based, so the loop runs from 1 through Count inclusive.
                for (int i = 1; i <= n; i++)
                {
                    var item = doc.Styles[i];

                    string ename;
                    try
                    {
                        ename = Convert.ToString(item.NameLocal);
                    }
                    catch
                    {
                        // A style whose NameLocal can't be read is skipped, so one bad entry
                        // doesn't end the scan.
                        continue;
                    }

                    // The first match in collection order wins; the comparison is ordinal and
                    // ignores case, so "Heading 1" matches "heading 1".
                    if (string.Equals(ename, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log($"WordBridge：遍历样式找「{name}」失败 —— {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// 判断一个文档里的样式是不是字符样式。找不到样式或读取类型失败时按段落样式处理（返回 false）。
        /// </summary>
        private static bool IsCharacterStyle(dynamic doc, string styleName)
        {
            var s = FindStyleByName(doc, styleName);
            if (s == null)
            {
                return false;
            }

            try
            {
                // The late-bound Type value is converted to int before it is compared with the
                // enum constant.
                return Convert.ToInt32(s.Type) == (int)Word.WdStyleType.wdStyleTypeCharacter;
            }
            catch (Exception ex)
            {
                Diag.Log($"WordBridge：读取样式类型失败，按段落样式处理 —— {ex.Message}");
                return false;
            }
        }

        // ---------------------------------------------------- 附录一级条标题映射

        /// <summary>把普通条标题样式名映射为附录变体名。</summary>
        public static string? AnnexVariantOf(string styleName)
        {
            if (string.IsNullOrEmpty(styleName))
            {
                return null;
            }

            if (styleName == Prefix + "章标题")
            {
                return Prefix + "附录一级条标题";
            }

            // 每一级映射到附录中低一级的样式，五级仍映射到五级
            string[] parts = { "一级", "二级", "三级", "四级", "五级" };
            // targets[i] pairs with parts[i]: Prefix + "三级条标题" maps to Prefix + "附录四级条标题", while
            // 五级 maps to itself because there is no lower level.
            string[] targets = { "二级", "三级", "四级", "五级", "五级" };

            for (int i = 0; i < parts.Length; i++)
            {
                if (styleName == Prefix + parts[i] + "条标题")
                {
                    return Prefix + "附录" + targets[i] + "条标题";
                }
                if (styleName == Prefix + parts[i] + "无标题")
                {
                    return Prefix + "附录" + targets[i] + "无标题";
                }
            }
            // Reached for any name that matches neither 章标题 nor one of the level patterns,
            // including names without Prefix.
            return null;
        }
    }
}
