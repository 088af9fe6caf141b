/*
 * Builds a baseline of selected Word styles by reading each style's paragraph indents, spacing and
 * font slots into a StyleFormat. Results are keyed by style name. A style that cannot be read is
 * logged and left out, so the loop goes on to the remaining names.
 */
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 变更前的样式基准快照。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// 读取文档中指定样式定义的基准格式。
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, StyleFormat> ReadStyleFormats(
            dynamic document, System.Collections.Generic.HashSet<string> styleNames)
        {
            // The ordinal comparer makes lookups case-sensitive, so "Heading" and "heading" would
            // be separate keys.
            var result = new System.Collections.Generic.Dictionary<string,
                DocSnapshot.StyleFormat>(System.StringComparer.Ordinal);

            foreach (string styleName in styleNames)
            {
                try
                {
                    // If the name lookup throws, the catch below logs it, and callers must expect
                    // that key to be absent.
                    dynamic style = document.Styles[styleName];
                    if (style == null) continue;

                    dynamic pf = style.ParagraphFormat;
                    var sf = new StyleFormat();
                    sf.FirstLineIndent = ToFloat(pf.FirstLineIndent);
                    sf.LeftIndent = ToFloat(pf.LeftIndent);
                    sf.RightIndent = ToFloat(pf.RightIndent);
                    sf.SpaceBefore = ToFloat(pf.SpaceBefore);
                    sf.SpaceAfter = ToFloat(pf.SpaceAfter);
                    ReadFontSlots(style.Font, out sf.FontAscii, out sf.FontFarEast);
                    result[styleName] = sf;
                }
                catch (System.Exception ex)
                {
                    Diag.Log("DocSnapshot：读取样式「" + styleName + "」基准格式失败：" + ex.Message);
                }
            }

            return result;
        }

        private static float ToFloat(object value)
        {
            try
            {
                // Invariant culture makes string values such as "12.5" parse the same on every
                // locale.
                return System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Unconvertible values become 0, so 0 can mean either a real zero or an unreadable
                // value.
                return 0f;
            }
        }
    }
}
