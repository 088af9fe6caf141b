/*
 * Decides whether the section after the current one can be reused as an existing landscape page
 * instead of a new one. If all checks pass, it continues page numbering on that section and the
 * one after it, fills in missing landscape boxes, and moves the cursor to the section's start. Any
 * exception from Word returns false.
 */
using Microsoft.Office.Interop.Word;
using System;
using Microsoft.Office.Tools.Word;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO.Compression;

// ============================================================
// WordBridge —— Word 对象模型的运行时薄封装
// 以 dynamic（运行时后期绑定）访问 Word 对象。
// ============================================================

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // ----- 横向章节复用：复用已有横排 landscape 节 -----
        private static bool TryReuseFollowingLandscape(dynamic doc, int current, int pageEnd)
        {
            // 候选 = 下一节；条件：存在、确为横向、为空节、其起点与 pageEnd 相差不超过 2。
            try
            {
                int n = current + 1;
                // Word sections are indexed from 1, so if current is the last section there is
                // nothing to reuse.
                if (n > (int)doc.Sections.Count) return false;
                dynamic section = doc.Sections[n];
                // In Word's orientation enumeration, 1 is landscape.
                if (Convert.ToInt32(section.PageSetup.Orientation) != 1) return false;
                if (!IsEmptySection(doc, n)) return false;
                int start = (int)section.Range.Start;
                // For example, a start of 120 accepts a pageEnd from 118 to 122.
                if (pageEnd < start - 2 || pageEnd > start + 2) return false;
                ContinuePageNumbering(section, "复用横排节");
                // 复用横排节后的节同样续接页码
                if (n + 1 <= (int)doc.Sections.Count) ContinuePageNumbering(doc.Sections[n + 1], "复用横排节后");
                FillMissingLandscapeBoxes(doc);
                // 光标切回横排节开头
                dynamic hr = section.Range;
                // 1 collapses the range to its start, leaving an insertion point at the section's
                // first character.
                hr.Collapse(1);
                hr.Select();
                return true;
            }
            catch { return false; }
        }
    }
}
