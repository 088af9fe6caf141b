/*
 * Turns a paragraph of a late-bound Word document into a table-of-contents field and reports
 * success as a bool.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static bool InsertTocField(dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                try
                {
                    // Shrinks the range by one character so the paragraph mark survives the
                    // clearing; if that throws, the whole paragraph range is used.
                    range.MoveEnd(1, -1);
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:7079 空段落时无法前移，直接使用整段范围]：" + ex.Message);
                }
                range.Text = string.Empty;
                // The switches take heading levels 1-3, add hyperlinks, hide page numbers in web
                // view and include outline levels.
                dynamic field = doc.Fields.Add(range, -1, "TOC \\o \"1-3\" \\h \\z \\u", true);
                if (field == null) return false;

                // A failed update still counts as success, since the field already exists.
                try { field.Update(); }
                catch (Exception ex) { Diag.Log("WordBridge：目录域已插入但未自动更新：" + ex.Message); }
                try { doc.Paragraphs[paragraphNumber].CharacterUnitFirstLineIndent = 2; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7108 缩进设置失败不影响目录本身]：" + ex.Message); }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：插入目录域失败：" + ex.Message);
                return false;
            }
        }
    }
}
