/*
 * Moves the Word selection to a given page, asks WordBridge to insert a landscape section there,
 * and appends the outcome to the report; if the page cannot be located, it stops before any
 * insert.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    // 横排插入试验台：单独验证横排页插入机制。
    internal static partial class LandscapeLab
    {
        private static bool InsertLandscapeAt(dynamic doc, int page, StringBuilder report)
        {
            bool ok;
            string err;
            try
            {
                var r = doc.Content.GoTo(1, 1, page);
                if (r == null) { Line(report, "FAIL 定位不到第 " + page + " 页"); return false; }
                r.Select();
            }
            catch (Exception ex)
            {
                Line(report, "FAIL 定位第 " + page + " 页失败：" + ex.Message); return false;
            }
            try
            {
                // Exceptions here become ok = false with their message as err, so the report line
                // below is still written.
                ok = (bool)WordBridge.InsertLandscapeSection(doc, out err);
            }
            catch (Exception ex) { ok = false; err = ex.Message; }
            // A null err is shown as (无).
            Line(report, "  在第 " + page + " 页插入横排页 → " + (ok ? "成功" : "失败：" + (err ?? "(无)")));
            return ok;
        }
    }
}
