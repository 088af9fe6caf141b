/*
 * Totals the pages of every section whose orientation is 1, via PagesOf, then multiplies by two
 * boxes per page when a document number is present.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        /// <summary>"应有框数"：横向节的页数总和乘以每页框数（带文档编号时每页 2 框）</summary>
        private static int ExpectedBoxCount(dynamic doc)
        {
            int perPage = HasDocumentNumber(doc) ? 2 : 1;
            int boxes = 0;
            try
            {
                int n = (int)doc.Sections.Count;
                // Sections is indexed from 1, so the loop runs 1 through n.
                for (var p = 1; p <= n; p++)
                {
                    if (Convert.ToInt32(doc.Sections[p].PageSetup.Orientation) != 1) continue;
                    boxes += PagesOf(doc, p).Count;
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：算应有框数失败：" + ex.Message); }
            // If the loop throws, the pages already counted are still multiplied and returned.
            return boxes * perPage;
        }
    }
}
