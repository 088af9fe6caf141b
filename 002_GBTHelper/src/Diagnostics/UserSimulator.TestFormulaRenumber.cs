/*
 * Runs a formula-renumbering self-test on an open Word document through dynamic calls. It finds
 * the first body-formula paragraph, puts a collapsed selection just before it, and asks WordBridge
 * to insert a numbered formula there. It then rescans every formula paragraph and reads each
 * trailing number. The check passes only when the numbers read 1,2,3,4. Progress goes to the
 * supplied log, while a failure to type the sample text goes to Diag.Log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class UserSimulator
    {
        // -----------------------------------------------------------------
        // 公式编号顺延的自测：在第一个正文公式前插入一个新公式。
        // 然后按段落顺序收集所有正文公式末尾的"(n)"编号，
        // 检查它们是否为 1,2,3,4。
        // -----------------------------------------------------------------
        private static void TestFormulaRenumber(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[6b] 在公式 1 前插入新公式，验证后续编号顺延：");
            int firstFormulaIdx = -1;
            int paraCount = (int)doc.Paragraphs.Count;
            for (int p = 1; p <= paraCount; p++)
            {
                if (string.Equals(WordBridge.GetParagraphStyle(doc, p), "GBalritro_正文公式", StringComparison.Ordinal))
                {
                    firstFormulaIdx = p;
                    break;
                }
            }
            // This test covers both "no formula found" (-1) and a formula in paragraph 1, where no
            // earlier paragraph exists to place the cursor in.
            if (firstFormulaIdx <= 1)
            {
                log.AppendLine("   · 跳过：未找到可用的公式段");
                return;
            }
            log.AppendLine("   · 定位：第 " + firstFormulaIdx.ToString() + " 段为第一个公式；前一段样式“"
                + WordBridge.GetParagraphStyle(doc, firstFormulaIdx - 1) + "”，文本“"
                + (WordBridge.GetParagraphText(doc, firstFormulaIdx - 1) ?? string.Empty).Trim() + "”");

            // 光标放到前一段末尾（公式段起点之前），由插入公式编号在此处新建公式
            int formulaStart = (int)doc.Paragraphs[firstFormulaIdx].Range.Start;
            // One character before the formula paragraph's start lies inside the previous
            // paragraph.
            doc.Range(formulaStart - 1, formulaStart - 1).Select();
            string insertMsg;
            bool inserted = WordBridge.InsertFormulaNumber(out insertMsg);
            log.AppendLine("   · 在公式 1 前插入：" + (inserted ? "成功" : "失败 —— " + insertMsg));
            if (!inserted)
            {
                return;
            }
            log.AppendLine("   · 返回说明：" + (insertMsg ?? string.Empty));
            try
            {
                WordBridge.Application.Selection.TypeText("X_0 = a + b × c");
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [UserSimulator.cs:659 演示文本]：" + ex.Message);
            }

            // 收集所有正文公式末尾的编号
            List<string> numbers = new List<string>();
            // The count is read again because the insertion added paragraphs.
            paraCount = (int)doc.Paragraphs.Count;
            for (int s = 1; s <= paraCount; s++)
            {
                if (string.Equals(WordBridge.GetParagraphStyle(doc, s), "GBalritro_正文公式", StringComparison.Ordinal))
                {
                    // Group 2 holds only the digits, so "(A.3)" yields "3". Formula paragraphs
                    // without a trailing number are skipped.
                    Match m = Regex.Match(((string)(WordBridge.GetParagraphText(doc, s) ?? string.Empty)).Trim(), @"\(([A-Z]\.)?(\d+)\)\s*$");
                    if (m.Success)
                    {
                        numbers.Add(m.Groups[2].Value);
                    }
                }
            }
            string sequence = string.Join(",", numbers.ToArray());
            // For example, "1,2,2,3" stops the loop at index 2 with false, and three numbers fail
            // the length test.
            bool sequenceOk = numbers.Count == 4;
            for (int w = 0; sequenceOk && w < numbers.Count; w++)
            {
                sequenceOk = numbers[w] == (w + 1).ToString();
            }
            log.AppendLine("   · 公式编号序列：" + sequence + "（" + (sequenceOk ? "顺延正确" : "异常") + "）");
        }
    }
}
