/*
 * Hands out per-document name-sync caches and makes a Word document's floating drawings visible
 * again. The cache lookup ties one cache to each document object. The visibility check walks every
 * window of the document and switches drawings on and picture placeholders off, logging failures
 * as it goes.
 */
using System;
using GBTHelper.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        internal static NameSyncCache NameSyncCacheFor(object doc)
        {
            // A null document gets a new, unshared cache on every call; otherwise GetValue builds
            // one on first request and returns that same one later.
            return doc != null ? NameSyncCaches.GetValue(doc, k => new NameSyncCache()) : new NameSyncCache();
        }

        // ---- 「显示绘图和文本框」开关 ----
        // 封面上的 GB 标志、国标名称条等装饰都是浮动图形。
        // 文档设置里这个开关一旦被关掉，它们仍留在文档里，但界面完全看不见。
        public static bool EnsureDrawingsVisible(dynamic doc)
        {
            if (doc == null) return false;
            bool changed = false;
            try
            {
                int n;
                // If the count can't be read, no window is touched; Word windows are numbered from
                // 1.
                try { n = (int)doc.Windows.Count; } catch { n = 0; }
                for (int i = 1; i <= n; i++)
                {
                    // Errors are caught per window, so one failing window doesn't stop the rest.
                    try
                    {
                        dynamic view = doc.Windows[i].View;
                        bool on;
                        // An unreadable setting is treated as on, so nothing is written to it.
                        try { on = (bool)view.ShowDrawings; } catch { on = true; }
                        if (!on) { view.ShowDrawings = true; changed = true; }
                        // 「图片和对象占位符」开着时，浮动图片全变成灰方块
                        // ——GB 标志、国标名称条一并。关掉它。
                        bool ph;
                        // An unreadable setting is treated as off and left alone.
                        try { ph = (bool)view.ShowPicturePlaceholders; } catch { ph = false; }
                        if (ph) { view.ShowPicturePlaceholders = false; changed = true; }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：打开「显示绘图和文本框」失败（窗口 #" + i + "）：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：打开「显示绘图和文本框」失败：" + ex.Message); }
            if (changed) Diag.Log("WordBridge：已打开「视图-显示绘图和文本框」（封面 GB 标志/国标名称条是浮动图片，该开关被关掉时文档里有图、界面看不见）");

            // True only if at least one view setting was actually changed.
            return changed;
        }
    }
}
