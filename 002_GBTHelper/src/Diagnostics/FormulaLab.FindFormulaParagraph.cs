/*
 * Reads counts of equations, inline shapes and paragraphs from a late-bound document object, and
 * finds the first paragraph that holds an equation. Each count helper turns a failed read into -1,
 * and the paragraph search builds on the paragraph count.
 */
using System;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 公式实验室。
    /// </summary>
    internal static partial class FormulaLab
    {
        private static int FindFormulaParagraph(dynamic doc)
        {
            int n = ParaCount(doc);
            // Paragraphs are indexed from 1. If the count read failed (-1), the loop is skipped
            // and the search returns -1.
            for (int i = 1; i <= n; i++)
            {
                try
                {
                    if (Convert.ToInt32(doc.Paragraphs[i].Range.OMaths.Count) > 0)
                        return i;
                }
                catch (Exception ex)
                {
                    // A paragraph whose equations cannot be read is logged and skipped, so the
                    // search goes on.
                    Diag.Log("静默忽略 [FormulaLab.cs:264 该段取不到 OMaths，跳过]：" + ex.Message);
                }
            }
            return -1;
        }

        private static int OmCount(dynamic doc)
        {
            // -1 marks a failed read, so callers can tell it apart from a real zero.
            try { return Convert.ToInt32(doc.OMaths.Count); }
            catch { return -1; }
        }

        private static int ShapeCount(dynamic doc)
        {
            try { return Convert.ToInt32(doc.InlineShapes.Count); }
            catch { return -1; }
        }

        private static int ParaCount(dynamic doc)
        {
            try { return Convert.ToInt32(doc.Paragraphs.Count); }
            catch { return -1; }
        }
    }
}
