/*
 * Checks, in a new Word document, that formula renumbering skips an empty formula-styled
 * paragraph: an empty one is placed before "x=1", both get the formula style, and after
 * renumbering from 1 only the second should carry "(1)". Any exception is logged as a failed
 * check, and the document is always closed.
 */
using System;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void ScenarioBlankFormulaSkipped(dynamic app)
        {
            Log("==== F8 空公式段不占编号 ====");
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();

                // 段1：名为公式样式但无 OMath。它不能消耗 1。
                int index1 = 0;
                string startText1 = null;
                WordBridge.EnsureStandardStyles(doc, out index1, out startText1);
                doc.Content.Text = "x=1";
                // The new empty paragraph becomes paragraph 1 and "x=1" moves to paragraph 2,
                // which the index-based checks below rely on.
                doc.Paragraphs[1].Range.InsertParagraphBefore();
                doc.Paragraphs[1].Range.Style = "GBalritro_正文公式";
                doc.Paragraphs[2].Range.Style = "GBalritro_正文公式";

                string error1 = null;
                bool renumber1 = WordBridge.RenumberFormulasForTest(doc, 1, out error1);
                Check("F8 重编号返回", renumber1, renumber1 ? "true" : "false：" + error1);
                string first = ParaText(doc, 1).TrimEnd('\r', '\a');
                string second = ParaText(doc, 2).TrimEnd('\r', '\a');
                // Digits in either ASCII or full-width parentheses count as a number here.
                Check("F8 空公式段无编号", !Regex.IsMatch(first, @"[\(（]\d+[\)）]"), "第1段=" + Escape(first));
                Check("F8 真实公式从 (1) 开始", second.Contains("(1)"), "第2段=" + Escape(second));
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                Fail("F8 异常", ex.Message);
            }
            finally
            {
                CloseDoc(doc);
            }
        }

    }
}
