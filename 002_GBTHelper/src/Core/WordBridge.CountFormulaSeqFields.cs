/*
 * Checks that a formula number in a Word paragraph came out right: exactly one "SEQ GBFormula"
 * field, not inside an Office Math object, with the paragraph ending in a bracketed number.
 * ValidateFormulaNumbering runs CountFormulaSeqFields, then SeqFieldInsideMath, then a suffix
 * regex, and stops at the first failure with a message asking the user to undo.
 * PrefixOfFormulaNumber separately pulls a letter prefix out of a number string.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GBTHelper.Core
{
    // Word COM (late-bound) bridge.
    internal static partial class WordBridge
    {
        /// <summary>
        /// Word collections are 1-based, hence the 1..Count loop; an error on one field is logged
        /// and skipped, while an error reading the collection returns the count reached so far (0
        /// if Count itself failed).
        /// </summary>
        private static int CountFormulaSeqFields(dynamic range)
        {
            int count = 0;
            try
            {
                int total = Convert.ToInt32(range.Fields.Count);
                for (int i = 1; i <= total; i++)
                {
                    try
                    {
                        if (FieldCodeStartsWith(range.Fields[i], "SEQ GBFormula"))
                        {
                            count++;
                        }
                    }
                    catch (Exception innerFe)
                    {
                        Diag.Log("WordBridge：枚举公式 SEQ 域时跳过一项：" + innerFe.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取段落域集合失败：" + ex.Message);
            }

            return count;
        }

        private static bool SeqFieldInsideMath(dynamic range)
        {
            try
            {
                string wordOpenXml = Convert.ToString(range.WordOpenXML) ?? string.Empty;
                if (wordOpenXml.Length == 0)
                {
                    return false;
                }

                XDocument doc = XDocument.Parse(wordOpenXml, LoadOptions.PreserveWhitespace);
                XNamespace math = "http://schemas.openxmlformats.org/officeDocument/2006/math";
                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                foreach (XElement oMath in doc.Descendants(math + "oMath"))
                {
                    var sb = new System.Text.StringBuilder();
                    // A field code can be split across several runs, so all instrText pieces under
                    // one oMath are joined before the case-insensitive search.
                    foreach (XElement instrText in oMath.Descendants(w + "instrText"))
                    {
                        sb.Append(instrText.Value);
                    }

                    if (sb.ToString().IndexOf("SEQ GBFormula", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any parse or COM error counts as "not inside", so the remaining checks still
                // run.
                Diag.Log("WordBridge：检查编号域是否在公式内失败（放行）：" + ex.Message);
                return false;
            }
        }

        private static bool ValidateFormulaNumbering(
            dynamic doc,
            int paragraphNumber,
            string prefix,
            out string message)
        {
            message = null;
            prefix = prefix ?? string.Empty;
            try
            {
                // paragraphNumber is Word's 1-based paragraph index.
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                int seqCount = CountFormulaSeqFields(range);
                if (seqCount != 1)
                {
                    message = "公式编号校验失败：本段 SEQ 编号域应有 1 个，实际 "
                        + seqCount + " 个。请按 Ctrl+Z 撤销后重试。";
                    return false;
                }

                if (SeqFieldInsideMath(range))
                {
                    message = "公式编号校验失败：编号域落在了公式对象内部（会被公式吞掉、不触发制表位）。"
                        + "请按 Ctrl+Z 撤销后重试；若反复出现，请把显示公式改为行内版式再点「公式编号」。";
                    return false;
                }

                string text = Convert.ToString(range.Text) ?? string.Empty;
                // Strips the paragraph mark '\r' and cell-end '\a' before trailing whitespace, so
                // the regex's $ sees the number.
                string tail = text.TrimEnd('\r', '\a').TrimEnd();
                // With prefix "A." this matches "(A.12)" or full-width "（A.12）" at the end, 1–4
                // digits; mixed brackets such as "(A.3）" also pass.
                string suffixPattern = "[\\(（]" + Regex.Escape(prefix) + "\\d{1,4}[\\)）]$";
                if (!Regex.IsMatch(tail, suffixPattern))
                {
                    // Shows at most the last 24 characters of the paragraph.
                    message = "公式编号校验失败：段尾不是“(" + prefix + "编号)”形态，实际段尾为“"
                        + (tail.Length > 24 ? tail.Substring(tail.Length - 24) : tail) + "”。"
                        + "请按 Ctrl+Z 撤销后重试。";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                message = "公式编号校验异常：" + ex.Message;
                return false;
            }
        }

        private static string PrefixOfFormulaNumber(string number)
        {
            // "（A.3）" yields "A."; "(12)" and "(AB.3)" yield empty, since the prefix must be one
            // uppercase letter and a dot.
            Match match = Regex.Match(number ?? string.Empty, @"^[\(（]\s*(?<prefix>[A-Z]\.)?\d+[\)）]\s*$");
            if (!match.Success || !match.Groups["prefix"].Success)
            {
                return string.Empty;
            }

            return match.Groups["prefix"].Value;
        }
    }
}
