/*
 * Fills nearly empty landscape sections of a late-bound Word document with a numbered test line,
 * then asks WordBridge to reapply landscape headers and records the outcome in a report. Both
 * steps catch their own exceptions, logging or reporting the message instead of rethrowing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 横排页书眉 / 页码 实验室。
    /// </summary>
    internal static partial class LandscapeLab
    {
        /// <summary>
        /// 给每个几乎没有文字的横排节写入一行测试内容，
        /// 返回写入的节数。
        /// </summary>
        private static int FillLandscapeSections(dynamic doc)
        {
            int filled = 0;
            try
            {
                int total = (int)doc.Sections.Count;
                // Word collections are 1-based, so i runs from 1 to total; i also labels the
                // inserted line.
                for (int i = 1; i <= total; i++)
                {
                    var sec = doc.Sections[i];
                    // An orientation value of 1 is treated as landscape.
                    if (Convert.ToInt32(sec.PageSetup.Orientation) != 1) continue; // 只处理横排页
                    string text = Clean(Convert.ToString(sec.Range.Text));
                    if (text.Length <= 3)
                    {
                        int pos = InsertionPointInSection(doc, i);
                        var ip = doc.Range(pos, pos);
                        // The trailing \r ends the inserted paragraph.
                        ip.Text = "横向页内容 " + i.ToString() + "：用于验证多张横排页的书眉与页码。\r";
                        filled++;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early, and the count of sections filled so far is
                // still returned.
                Diag.Log("LandscapeLab：给横排节写内容失败：" + ex.Message);
            }
            return filled;
        }

        /// <summary>
        /// 再请 WordBridge 重新设一次每个横排节的书眉，并把结果写进报告。
        /// </summary>
        private static void RefreshLandscapeNow(dynamic doc, StringBuilder report)
        {
            string n = null;
            try
            {
                // n carries WordBridge's detail text, shown in parentheses in the report line.
                bool ok = WordBridge.RefreshLandscapeHeaders(doc, out n);
                Line(report, "  重排横排书眉：" + (ok ? "成功" : "失败") + "（" + n + "）");
            }
            catch (Exception ex)
            {
                Line(report, "  重排横排书眉抛异常：" + ex.Message);
            }
        }
    }
}
