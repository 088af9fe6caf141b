/*
 * Scans pages 1 to pages of the active window's first pane and returns the numbers of pages with
 * no rectangles, comma-joined; Word errors are logged and replaced by fixed status text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 交互诊断：只读探针，可安全重复运行。
    /// </summary>
    internal static partial class InteractionLab
    {
        private static string BlankPageList(dynamic doc, int pages)
        {
            // Zero or negative counts return the not-measured marker without touching Word.
            if (pages <= 0) return "（未测）";
            dynamic v;
            try { v = WordBridge.Application.ActiveWindow.Panes[1]; }
            catch (Exception ex) { Diag.Log("静默忽略 [" + "InteractionLab.cs BlankPageList 取窗格" + "]：" + ex.Message); return "（取不到窗格）"; }
            List<string> r = new List<string>();
            for (int p = 1; p <= pages; p++)
            {
                // A single page that throws ends the scan with the unsupported marker, discarding
                // the pages already found.
                try
                {
                    // Example: pages=3 with only page 2 having zero rectangles gives "2".
                    bool he = Convert.ToInt32(v.Pages[p].Rectangles.Count) == 0;
                    if (he) r.Add(p.ToString());
                }
                catch (Exception ex) { Diag.Log("静默忽略 [" + "InteractionLab.cs BlankPageList 第 " + p + " 页" + "]：" + ex.Message); return "（宿主不支持 Pages 集合）"; }
            }
            return r.Count == 0 ? "无" : string.Join(",", r.ToArray());
        }
    }
}
