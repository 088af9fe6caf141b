/*
 * Helpers that work on a Word document through a dynamic object and WordBridge: they record a
 * synced cover name in a cache, reuse or re-find a cached paragraph index by style, and check a
 * body paragraph for STYLEREF fields.
 */
using System;
using System.IO.Compression;
using xml = System.Xml.Linq;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void RememberSyncedName(WordBridge.NameSyncCache cache, string name)
        {
            // A null cache makes this a no-op.
            if (cache == null) return;
            cache.LastCoverName = name;
            cache.Synced = true;
        }

        private static int CachedParagraph(dynamic doc, ref int slot, string styleToken)
        {
            int n = 0;
            // If the count can't be read, n is 0, so any cached slot counts as out of range.
            try { n = (int)doc.Paragraphs.Count; } catch { n = 0; }
            if (slot > 0 && slot <= n)
            {
                try
                {
                    string style = (string)WordBridge.GetParagraphStyle(doc, slot) ?? "";
                    if (style.IndexOf(styleToken, StringComparison.Ordinal) >= 0) return slot;
                }
                catch { /* 取样式失败就走重找 */ }
                // The slot is cleared first, so a failed search leaves -1. For example, slot 5
                // with the wrong style and a search returning 0 gives slot -1 and a result of 0.
                slot = -1;
            }
            int f = WordBridge.FindParagraphByXmlHint(doc, styleToken);
            if (f > 0) slot = f;
            return f;
        }

        private static bool BodyNameHasStyleRef(dynamic doc, int body)
        {
            try
            {
                dynamic f = doc.Paragraphs[body].Range.Fields;
                int n = (int)f.Count;
                // The fields collection is 1-based.
                for (int i = 1; i <= n; i++)
                    if (((string)WordBridge.FieldCodeText(f[i])).IndexOf("STYLEREF", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            catch (Exception e) { Diag.Log("静默忽略 [SkeletonBuilder.cs:1561 取不到域集合就当没有（宿主差异）]：" + e.Message); }
            // Any failure while reading the fields also gives false.
            return false;
        }
    }
}
