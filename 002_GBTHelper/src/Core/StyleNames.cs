/*
 * Classifies style names of the GBalritro_ family: whether a name belongs to it, whether it
 * carries running text, or whether it is structural. The checks compare the part after the prefix
 * with fixed endings, beginnings and substrings, all ordinal. The structural check asks
 * DocSnapshot about heading levels before anything else.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>「国标样式」（GBalritro_*）的名称判定。</summary>
    internal static class StyleNames
    {
        public const string Prefix = "GBalritro_";

        public static bool IsStandard(string name)
        {
            // The name must have something after the prefix, so "GBalritro_" alone is not a
            // standard style.
            return !string.IsNullOrEmpty(name) && name.StartsWith(Prefix, StringComparison.Ordinal) && name.Length > Prefix.Length;
        }

        /// <summary>承载正文文字的样式：标准正文、列项、注、示例、脚注内容、术语条目、参考文献条目。</summary>
        public static bool IsBodyLike(string name)
        {
            if (!IsStandard(name)) return false;
            // rest is the name without the prefix; for example, "GBalritro_注" gives "注", which
            // counts as body-like.
            string rest = name.Substring(Prefix.Length);
            return rest == "标准正文" || rest.EndsWith("列项", StringComparison.Ordinal) || rest.EndsWith("级项", StringComparison.Ordinal)
                || rest.StartsWith("注", StringComparison.Ordinal) || rest.StartsWith("示例", StringComparison.Ordinal)
                || rest.EndsWith("脚注内容", StringComparison.Ordinal) || rest.StartsWith("术语条", StringComparison.Ordinal)
                || rest == "参考文献条目";
        }

        /// <summary>结构性样式：各级标题、封面与目次、图表题、公式、附录标识等，不按正文格式衡量。</summary>
        public static bool IsStructuralStyle(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            // Heading levels are checked before the prefix test, so headings count as structural
            // even outside the GBalritro_ family.
            if (DocSnapshot.HeadingLevel(name) >= 0 || DocSnapshot.BuiltinHeadingLevel(name) > 0) return true;
            if (!IsStandard(name)) return false;
            string rest = name.Substring(Prefix.Length);
            // Any one of these substrings is enough; for example, "GBalritro_表格标题" matches both
            // the 标题 ending and 表格.
            return rest.EndsWith("标题", StringComparison.Ordinal) || rest.Contains("封面") || rest.Contains("公式")
                || rest.Contains("附录") || rest.Contains("目录") || rest.Contains("文件编号") || rest.Contains("文件名称")
                || rest.Contains("标准标志") || rest.Contains("标准称谓") || rest.Contains("ICS") || rest.Contains("发布")
                || rest.Contains("实施") || rest.Contains("表格") || rest.Contains("破折号");
        }
    }
}
