/*
 * Reads a Word document's protection state and decides whether a paragraph lies in a cover
 * section, using late-bound calls on a dynamic document. TryGetProtectionType is the one reader
 * that IsProtected and DescribeProtection build on. IsInCoverSection checks section count and
 * position first, then tests the saved package XML through FirstSectionIsCoverLayout. Errors never
 * escape: each path returns false or a fallback label.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        internal static bool TryGetProtectionType(dynamic doc, out int type)
        {
            // Set before the null check so that every false return leaves -1, the code
            // DescribeProtection labels as unprotected.
            type = -1;
            if (doc == null)
            {
                return false;
            }
            try
            {
                type = (int)doc.ProtectionType;
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取 ProtectionType 失败：" + ex.Message);
                return false;
            }
        }

        public static bool IsProtected(dynamic doc)
        {
            // A failed read also yields false, so an unreadable document counts as not protected.
            return TryGetProtectionType(doc, out int type) && (type != -1);
        }

        public static string DescribeProtection(dynamic doc)
        {
            if (TryGetProtectionType(doc, out int type))
            {
                switch (type)
                {
                    case -1:
                        return "未保护(-1)";
                    case 0:
                        return "修订跟踪(0)";
                    case 1:
                        return "批注(1)";
                    case 2:
                        return "仅允许填写窗体(2)";
                    case 3:
                        return "只读(3)";
                }
                return "其它(" + type + ")";
            }
            // Reached only after a failed read, so a null document is reported apart from a read
            // error.
            if (doc == null)
            {
                return "没有打开的文档";
            }
            return "读不到保护状态";
        }

        public static bool IsInCoverSection(dynamic doc, int paragraphNumber)
        {
            // Word paragraph indexes start at 1, so 0 or a negative number can never name a
            // paragraph.
            if (paragraphNumber <= 0)
            {
                return false;
            }
            try
            {
                dynamic sections = doc.Sections;
                // A document with a Count of 1 has no separate cover, so it returns false before
                // any paragraph is read.
                if (((int)sections.Count) < 2)
                {
                    return false;
                }
                dynamic paragraph = doc.Paragraphs[paragraphNumber];
                dynamic range = paragraph.Range;
                int sectionIndex = (int)range.Sections[1].Index;
                if (sectionIndex != 1)
                {
                    return false;
                }
                return FirstSectionIsCoverLayout(doc);
            }
            catch
            {
                return false;
            }
        }

        private static bool FirstSectionIsCoverLayout(dynamic doc)
        {
            try
            {
                string text = ReadPackage(doc);
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }
                string text2 = GetPart(PackageParts(text), "word/document.xml");
                if (string.IsNullOrEmpty(text2))
                {
                    return false;
                }
                // Only the first match is tested, and the marker must appear inside that matched
                // text.
                Match match = SectPrRegex.Match(text2);
                return match.Success && CoverPgMarMarker.IsMatch(match.Value);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取第 1 节版式失败：" + ex.Message);
                return false;
            }
        }
    }
}
