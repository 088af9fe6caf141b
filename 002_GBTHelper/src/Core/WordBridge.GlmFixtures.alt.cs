/*
 * Sets one edge of a Word table's border collection to a single line, heavy or light, for
 * three-line table styling, and logs instead of throwing when the call fails.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Word.Application;
using Window = Microsoft.Office.Interop.Word.Window;
using Document = Microsoft.Office.Interop.Word.Document;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // =====================================================================
        // 表格三线边框
        // =====================================================================

        /// <summary>将指定边设置为单线边框（粗线或细线）</summary>
        private static void SetBorder(object borders, int edge, bool bold)
        {
            // Any exception from the late-bound calls is logged and swallowed, so the caller
            // always continues.
            try
            {
                // The dynamic cast resolves Item(edge) at runtime, so an invalid edge surfaces
                // only here.
                dynamic src = ((dynamic)borders).Item(edge);
                src.LineStyle = 1; // wdLineStyleSingle
                src.LineWidth = bold ? 8 : 4; // wdLineWidth100pt(8) / wdLineWidth050pt(4)
            }
            catch (Exception ex) { Diag.Log($"静默忽略 [WordBridge.cs:2842 未注明原因]：{ex.Message}"); }
        }
    }
}
