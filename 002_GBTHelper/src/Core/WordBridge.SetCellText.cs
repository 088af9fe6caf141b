/*
 * Writes text into Word table cells and applies a table paragraph style to them through late-bound
 * COM calls. Each method first tries a precise per-range operation and, if that throws, falls back
 * to a cruder operation on the whole cell range. Failures in the fallbacks are only written to
 * Diag.Log, so callers see no exceptions.
 */
namespace GBTHelper.Core;

using System;

internal static partial class WordBridge
{
        private static void SetCellText(dynamic cell, string text)
        {
            try
            {
                // Write into the cell range without its end-of-cell mark.
                dynamic pr = cell.Range;
                // In Word's unit enumeration, 1 means characters, so the end is pulled back by one
                // character.
                pr.MoveEnd(Unit: 1, Count: -1); // exclude cell mark
                pr.Text = text;
            }
            catch
            {
                // Fallback for when trimming or assigning fails: the whole cell range is written
                // instead.
                try { cell.Range.Text = text; }
                catch (Exception ex2)
                {
                    Diag.Log($"静默忽略 [WordBridge.cs:2616 cell.Range.Text 失败]：{ex2.Message}");
                }
            }
        }

        private static void ApplyTableCellStyle(dynamic cell)
        {
            try
            {
                dynamic paras = cell.Range.Paragraphs;
                // Word collections are 1-based, so the loop runs from 1 to the count, and an empty
                // collection skips it.
                int cnt = Convert.ToInt32(paras.Count);
                for (int pi = 1; pi <= cnt; pi++)
                {
                    dynamic p = paras[pi];

                    // Ensure paragraph style.
                    try { p.Style = "GBalritro_表格"; } catch (Exception ex)
                    {
                        Diag.Log($"静默忽略 [WordBridge.cs:2645 p.Style 失败]：{ex.Message}");
                    }

                    // Remove list numbering at paragraph level.
                    try { p.Range.ListFormat.RemoveNumbers(); } catch (Exception ex)
                    {
                        Diag.Log($"静默忽略 [WordBridge.cs:2646 p.Range.ListFormat.RemoveNumbers() 失败]：{ex.Message}");
                    }
                }
            }
            catch
            {
                // Reached only if reading the paragraphs, their count or an item throws. The style
                // is then set on the whole range, and numbering is not removed.
                try { cell.Range.Style = "GBalritro_表格"; }
                catch (Exception ex2)
                {
                    Diag.Log($"静默忽略 [WordBridge.cs:2652 cell.Range.Style 失败]：{ex2.Message}");
                }
            }
        }
    }
