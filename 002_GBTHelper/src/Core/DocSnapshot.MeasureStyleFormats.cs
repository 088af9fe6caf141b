/*
 * Finds, for each requested style name, the font and paragraph format that style produces on a new
 * temporary Word document, and keeps results in a shared cache. Cached styles are served first
 * under CacheLock, and only the missing ones are measured by restyling the temporary document's
 * first paragraph. If opening or using the temporary document fails, the whole set is read from
 * style definitions through ReadStyleFormats instead. Styles whose own measurement failed are
 * filled the same way, and the combined results are then written to the cache.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
        // 测量样式的「基线格式」：样式名 -> 该样式在中性基底（临时文档）上的格式（字体 + 段落格式）
        // 结果按样式缓存，跨调用复用
        static Dictionary<string, StyleFormat> MeasureStyleFormats(dynamic document, HashSet<string> styleNames)
        {
            int temporaryDocument = 0;
            string temporaryPath = null;
            Dictionary<string, StyleFormat> measured = new Dictionary<string, StyleFormat>(StringComparer.Ordinal);
            // Null or empty input returns an empty dictionary without touching the cache or Word.
            if (styleNames == null || styleNames.Count == 0) return measured;
            // 先查缓存，命中的样式不再测量
            List<string> missing = new List<string>();
            lock (CacheLock)
            {
                foreach (string name in styleNames)
                {
                    StyleFormat cachedFormat;
                    // The cache is keyed by MeasurementKey(name), but the result dictionary uses
                    // the raw style name.
                    if (MeasurementCache.TryGetValue(MeasurementKey(name), out cachedFormat)) measured[name] = cachedFormat;
                    else missing.Add(name);
                }
            }
            if (missing.Count == 0)
            {
                Diag.Log("DocSnapshot：样式基线全部命中缓存（" + measured.Count + " 个样式），跳过临时文档测量");
                return measured;
            }
            if (measured.Count > 0) Diag.Log("DocSnapshot：样式基线部分命中缓存（" + measured.Count + " 个），只测缺的 " + missing.Count + " 个");
            // 未命中的样式才去开临时文档逐个测
            dynamic application = null;
            dynamic temporary = null;
            bool oldScreenUpdating = true;
            // The finally block restores ScreenUpdating only when the old value was actually read,
            // so a host that rejects the property is not written to.
            bool screenUpdatingRead = false;
            try
            {
                application = document.Application;
                try
                {
                    oldScreenUpdating = application.ScreenUpdating;
                    screenUpdatingRead = true;
                    application.ScreenUpdating = false;
                }
                catch (Exception ex) { Diag.Log("静默忽略 [DocSnapshot.cs:847 部分宿主不支持，忽略]：" + ex.Message); }
                temporary = application.Documents.Add();
                WordBridge.EnsureStandardStyles(temporary, out temporaryDocument, out temporaryPath);
                // Throwing here goes to the outer catch, which discards all measurements and falls
                // back to style definitions.
                if (temporary.Paragraphs.Count < 1) throw new InvalidOperationException("临时文档没有段落。");
                dynamic paragraph = temporary.Paragraphs[1];
                foreach (string name in missing)
                {
                    try
                    {
                        // The same paragraph is reused for every style, and its text is rewritten
                        // on each pass before the style is applied.
                        paragraph.Range.Text = "GBTHelper";
                        paragraph.Range.Style = name;
                        StyleFormat formatRead = ReadParagraphFormat(paragraph);
                        dynamic style = document.Styles[name];
                        // The paragraph format comes from the temporary document, but FontAscii
                        // and FontFarEast are overwritten from the source document's style
                        // definition.
                        if (style != null) ReadFontSlots(style.Font, out formatRead.FontAscii, out formatRead.FontFarEast);
                        measured[name] = formatRead;
                    }
                    catch (Exception ex) { Diag.Log("DocSnapshot：测量样式「" + name + "」基准格式失败：" + ex.Message); }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：临时文档测量基准格式失败，改读样式定义：" + ex.Message);
                // Partial results are dropped too, so after an outer failure every style is read
                // from its definition.
                measured.Clear();
            }
            finally
            {
                // Close(0) closes the temporary document without saving it.
                if (temporary != null) { try { temporary.Close(0); } catch (Exception ex) { Diag.Log("DocSnapshot：关闭临时文档失败：" + ex.Message); } }
                if (application != null && screenUpdatingRead) { try { application.ScreenUpdating = oldScreenUpdating; } catch (Exception ex) { Diag.Log("静默忽略 [DocSnapshot.cs:904 app.ScreenUpdating 失败]：" + ex.Message); } }
            }
            // In this branch nothing is written to the cache.
            if (measured.Count == 0) return ReadStyleFormats(document, styleNames);
            // 测量失败的样式改读样式定义补齐，再回填缓存
            foreach (string name in styleNames)
            {
                // Each failed style is read alone through a one-element set.
                if (!measured.ContainsKey(name)) { foreach (KeyValuePair<string, StyleFormat> item in ReadStyleFormats(document, new HashSet<string>(new[] { name }, StringComparer.Ordinal))) measured[item.Key] = item.Value; }
            }
            lock (CacheLock)
            {
                // Fallback values are cached along with measured ones, and cache hits are written
                // back unchanged.
                foreach (string name in measured.Keys) MeasurementCache[MeasurementKey(name)] = measured[name];
            }
            return measured;
        }

    }
}
