/*
 * Walks backward from the first paragraph whose style name contains the appendix marker and
 * deletes each picture-only paragraph until it reaches one with text. StripShapePlaceholder
 * removes line breaks and "/" so that a paragraph holding only shapes reads as empty.
 * TrimBodyEndingLine gets paragraph data through GetParagraphStyle and GetParagraphText and logs
 * errors through Diag instead of throwing. It returns the number of paragraphs it deleted.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>把段落文本里 COM 返回时插入的 \r / \n 以及 / 去掉，用于判断段落是不是纯图片。</summary>
        public static string StripShapePlaceholder(string text)
        {
            // Null or empty input gives an empty string, so callers can test Length without a null
            // check.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("/", string.Empty);
        }

        /// <summary>
        /// 修剪文档正文末尾的“图片终结线”：从【附录标识】样式段落之前往回找，跳过空段，
        /// 只包含图片（InlineShape 或浮动 Shape）的段落统统删除，遇到含文字的段落即停止。
        /// </summary>
        public static int TrimBodyEndingLine(dynamic doc)
        {
            if (doc == null) return 0;
            int removed = 0;
            try
            {
                int idxBegin = -1;
                // Word's paragraph collection is 1-based, so the scan runs from 1 up to Count
                // inclusive.
                int total = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= total; i++)
                {
                    string style = GetParagraphStyle(doc, i);
                    if (style.IndexOf("附录标识", StringComparison.Ordinal) >= 0)
                    {
                        idxBegin = i;
                        break;
                    }
                }
                if (idxBegin < 0)
                {
                    Diag.Log("WordBridge：TrimBodyEndingLine —— 共 " + total + " 段，未找到附录标识段（文档无附录或调用时机过早）");
                    return 0;
                }
                // A marker in paragraph 1 has nothing before it to trim.
                if (idxBegin < 2)
                {
                    return 0;
                }

                // Going downward keeps the indices still to visit valid, because deleting
                // paragraph i only shifts the paragraphs after it.
                for (int i = idxBegin - 1; i >= 1; i--)
                {
                    string paraText = GetParagraphText(doc, i);
                    string stripped = paraText.Replace("\r", string.Empty).Replace("\n", string.Empty);

                    int shapeCount = 0;
                    dynamic range = doc.Paragraphs[i].Range;
                    try
                    {
                        shapeCount = (int)range.InlineShapes.Count;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [WordBridge.cs:8035 InlineShapes 不可用（极少见）时按浮动形状兜底]："
                            + ex.Message);
                    }
                    // Floating shapes anchored in the range are counted only when no inline shape
                    // was found.
                    if (shapeCount <= 0)
                    {
                        try
                        {
                            shapeCount = (int)range.ShapeRange.Count;
                        }
                        catch
                        {
                            shapeCount = 0;
                        }
                    }

                    // For paragraphs [text, picture, empty, marker], the empty one is skipped, the
                    // picture is deleted and the text stops the walk, which returns 1.
                    if (shapeCount <= 0)
                    {
                        if (stripped.Length > 0)
                        {
                            break;
                        }
                        continue;
                    }

                    // Text such as "/\r" strips to nothing, so a paragraph with a shape and that
                    // text is deleted.
                    if (StripShapePlaceholder(stripped).Length > 0)
                    {
                        // 段落除图片外还含文字，保留。
                        break;
                    }

                    try
                    {
                        range.Delete();
                        removed++;
                    }
                    catch (Exception ex)
                    {
                        // The first failed deletion ends the walk and leaves the paragraphs above
                        // it untouched.
                        Diag.Log("WordBridge：TrimBodyEndingLine 删除第 " + i + " 段失败：" + ex.Message);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The deletions already made stay counted and are returned.
                Diag.Log("WordBridge：删除正文末尾图片终结线失败：" + ex.Message);
            }
            if (removed > 0)
            {
                Diag.Log("WordBridge：已删除正文末尾图片终结线 " + removed + " 条");
            }
            return removed;
        }
    }
}
