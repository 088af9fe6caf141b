/*
 * Writes document content through a Word automation object, where each helper styles the current
 * selection, types its text and closes the paragraph, so calls build the document in call order.
 * Errors are logged, not thrown, so later calls still run.
 */
using System;
using System.IO.Compression;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        private static void Chapter(dynamic app, string title) { Put(app, title, "GBalritro_章标题"); }
        private static void Clause1(dynamic app, string title) { Put(app, title, "GBalritro_一级条标题"); }
        private static void Clause2(dynamic app, string title) { Put(app, title, "GBalritro_二级条标题"); }
        private static void Clause3(dynamic app, string title) { Put(app, title, "GBalritro_三级条标题"); }
        private static void Prose(dynamic app, string text) { Put(app, text, "GBalritro_标准正文"); }
        /// <summary>
        /// Overload for callers that pass their own style name instead of the body-text style.
        /// </summary>
        private static void Prose(dynamic app, string text, string style) { Put(app, text, style); }
        private static void Note(dynamic app, string text) { Put(app, text, "GBalritro_注："); }
        private static void Example(dynamic app, string text) { Put(app, text, "GBalritro_示例："); }
        /// <summary>在当前位置插入公式编号。</summary>
        private static void OnFormula(dynamic app)
        {
            try
            {
                string bh;
                // The number comes back through the out parameter and is logged only when
                // non-empty.
                WordBridge.InsertFormulaNumber(out bh);
                if (!string.IsNullOrEmpty(bh)) Log("公式编号：" + bh);
            }
            catch (Exception ex) { Log("公式编号异常：" + ex.Message); }
        }

        private static void Put(dynamic app, string text, string style)
        {
            try
            {
                dynamic sel = app.Selection;
                // The style is set before typing so the new text takes it. Empty or null text
                // still leaves an empty paragraph in that style, because TypeParagraph always
                // runs.
                sel.Style = style;
                if (!string.IsNullOrEmpty(text)) sel.TypeText(text);
                sel.TypeParagraph();
            }
            catch (Exception ex) { Log("写段落失败（" + style + "）：" + ex.Message); }
        }
    }
}
