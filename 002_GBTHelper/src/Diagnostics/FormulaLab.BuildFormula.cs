using System;
using System.IO.Compression;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 公式诊断试验箱。
    /// </summary>
    internal static partial class FormulaLab
    {
        // 我们自己构建的 m:oMath（用来和文档里现有的做对照）
        private static void BuildFormula(dynamic doc, bool display, bool numberInside)
        {
            dynamic r = doc.Range(0, 0);
            dynamic omRange = doc.OMaths.Add(r);                            // 空 oMath
            // OMaths.Add returns the range of the new equation, so the equation is taken from that
            // range; with 1-based indexing that is OMaths[1].
            dynamic om = omRange.OMaths[1];
            try { om.Type = 1; /* wdOMathInline */ }
            catch (Exception ex) { Diag.Log("静默忽略 [FormulaLab.cs:232 om.Type 失败]：" + ex.Message); }

            om.Range.Text = "(x+a)^n = Σ";
            try { om.BuildUp(); }                                           // 规范线性形式
            catch (Exception ex) { Diag.Log("静默忽略 [FormulaLab.cs:234 om.BuildUp() 失败]：" + ex.Message); }

            // Switching to display only after BuildUp means the text is already built before the
            // equation gets its own centred line.
            if (display)
            {
                try { om.Type = 0; /* wdOMathDisplay */ }                   // 设为显示公式（单独成行、默认居中）
                catch (Exception ex) { Diag.Log("静默忽略 [FormulaLab.cs:237 om.Type 失败]：" + ex.Message); }
            }

            if (numberInside)
            {
                // The number is written at the equation's end offset, so "(2)" sits just after it
                // as plain text rather than inside the oMath.
                int end = Convert.ToInt32(om.Range.End);
                doc.Range(end, end).Text = "(2)";                           // 公式右侧的 (2)（普通字符，不在 oMath 里）
            }

            Log("    [dbg] 构造后：OMaths=" + OmCount(doc) + " 公式所在段=" + FindFormulaParagraph(doc) + " 段数=" + ParaCount(doc));
        }
    }
}
