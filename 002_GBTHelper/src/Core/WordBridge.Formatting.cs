/*
 * Adjusts Word section layout through late-bound COM calls and rewrites page-margin attributes in
 * document XML. SetEvenHeaderLeftAligned unlinks a section's even-page header, fills it from the
 * primary header when it is blank, and left-aligns it. NormalizeBodyMargins walks the tags matched
 * by BodyMarginTagRegex. It uses ReadMarginAttr to decide whether a tag qualifies and
 * WriteMarginAttr to overwrite or add each margin attribute. ApplyPageNumberLayout only writes a
 * diagnostic log entry and leaves the document untouched.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // 偶数页页眉：断开与上一节的关联；为空时从奇数页页眉复制内容，最后左对齐
        private static void SetEvenHeaderLeftAligned(object section)
        {
            dynamic sec = section;
            dynamic odd = null;
            // Index 1 is Word's primary header; index 3 below is the even-page header.
            try { odd = sec.Headers[1]; }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:5016 odd 失败]：" + ex.Message); }
            dynamic even = sec.Headers[3];
            even.LinkToPrevious = false;
            // The header is fetched again after unlinking, so later reads use a fresh reference.
            even = sec.Headers[3];
            bool isEmpty = true;
            try { isEmpty = Normalize(Convert.ToString(even.Range.Text)).Length == 0; }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:5026 读不到就当它是空的，尝试补内容]：" + ex.Message); }
            // Copies only when the even header is blank or unreadable and the primary header was
            // obtained.
            if (isEmpty && odd != null)
            {
                try { even.Range.FormattedText = odd.Range.FormattedText; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:5032 even.Range.FormattedText 失败]：" + ex.Message); }
            }
            // Alignment 0 is Word's left alignment; this runs even when the copy failed.
            even.Range.ParagraphFormat.Alignment = 0;
        }

        public static void ApplyPageNumberLayout(object doc)
        {
            Diag.Log("WordBridge：页码与书眉版式由模板自带（单数页居右、双数页居左，奇偶镜像），运行时不再改写页眉页脚（改写会给封面节挂上页眉页脚引用，压掉正文可用区）；页码体系（前置大写罗马 / 正文阿拉伯）在文件保存后由 ApplySkeletonPageNumbersToFile 离线写入");
        }

        private static string ReadMarginAttr(string tag, string name)
        {
            // Captures an optionally negative integer, e.g. w:top="-20" gives "-20"; returns null
            // if the attribute is absent.
            var m = Regex.Match(tag, name + "=\"(-?\\d+)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static string WriteMarginAttr(string tag, string name, int value)
        {
            var pattern = name + "=\"-?\\d+\"";
            var replacement = name + "=\"" + value + "\"";
            if (Regex.IsMatch(tag, pattern))
                return Regex.Replace(tag, pattern, replacement);
            // A missing attribute is appended before the self-closing end, e.g. <w:pgMar
            // w:top="1440"/> becomes <w:pgMar w:top="1440" w:right="1134"/>.
            return tag.Replace("/>", " " + replacement + "/>");
        }

        /// <summary>
        /// 把文档里 w:top 非零的 pgMar 改成骨架默认值；
        /// 1860/1134/1134/1417/1389/1134, gutter=284。
        /// </summary>
        private static string NormalizeBodyMargins(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return xml;
            return BodyMarginTagRegex.Replace(xml, m =>
            {
                var tag = m.Value;
                var top = ReadMarginAttr(tag, "w:top");
                // Tags without w:top, or with w:top="0", come back unchanged.
                if (top == null || top.Trim() == "0")
                    return tag;
                tag = WriteMarginAttr(tag, "w:top", 1860);
                tag = WriteMarginAttr(tag, "w:right", 1134);
                tag = WriteMarginAttr(tag, "w:bottom", 1134);
                tag = WriteMarginAttr(tag, "w:left", 1417);
                tag = WriteMarginAttr(tag, "w:header", 1389);
                tag = WriteMarginAttr(tag, "w:footer", 1134);
                tag = WriteMarginAttr(tag, "w:gutter", 284);
                return tag;
            });
        }
    }
}
