/*
 * Adds a formula number after a picture, OLE object or EQ field in one Word paragraph, through
 * late-bound COM calls. It finds where the formula object ends and checks that this position lies
 * inside the paragraph. It refuses when other text follows the object, unless that text is a bare
 * bracketed tag. It returns true without writing when CountFormulaSeqFields reports exactly one
 * and the tail already matches the prefixed number. Otherwise it clears the tail, inserts a number
 * field and normalises the run in one undo scope, then re-reads the paragraph to verify; failures
 * return false with a logged message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 操作层。
    /// </summary>
    internal static partial class WordBridge
    {
        private static bool AppendNumberAfterObject(dynamic doc, int paragraphNumber, string prefix, FormulaKind kind, out string message)
        {
            message = null;
            dynamic paragraph = doc.Paragraphs[paragraphNumber];
            dynamic range = paragraph.Range;
            int paragraphStart = (int)range.Start;
            // End minus one leaves out the paragraph mark, so a range of 100–121 gives
            // paragraphEnd 120.
            int paragraphEnd = (int)range.End - 1;
            int position = -1; // 公式对象的结束位置

            string label = kind == FormulaKind.Picture ? "图片形式的公式"
                         : kind == FormulaKind.Ole     ? "OLE 公式对象（MathType 等）"
                         :                               "EQ 域";

            try
            {
                if (kind == FormulaKind.EqField)
                {
                    // 域可能是嵌套的（比如本身夹在另一个域里面），所以不能只读 Fields[1]——
                    // 必须扫整段全部域，按类型挑出真正的公式域（Type=10）。
                    int fieldCount = Convert.ToInt32(range.Fields.Count);
                    // The first field whose type is 10 or whose code begins with EQ wins, and its
                    // end becomes the anchor.
                    for (int fi = 1; fi <= fieldCount; fi++)
                    {
                        dynamic f = range.Fields[fi];
                        int fieldType = -1;
                        try { fieldType = Convert.ToInt32(f.Type); } catch (Exception exType) { Diag.Log("静默忽略 [WordBridge.cs:1063 Convert.ToInt32(f.Type) 失败]：" + exType.Message); }
                        string fieldCode = FieldCodeText(f);
                        if (fieldType == 10 || fieldCode.TrimStart().StartsWith("EQ", StringComparison.OrdinalIgnoreCase))
                        {
                            position = Convert.ToInt32(f.Range.End);
                            break;
                        }
                    }
                }
                else
                {
                    // Only the first inline shape is used; if there is none, the call throws and
                    // the catch below reports it.
                    position = Convert.ToInt32(range.InlineShapes[1].Range.End);
                }
            }
            catch (Exception exx)
            {
                message = "该段含" + label + "，但取不到它的结束位置（" + exx.Message + "）。为避免破坏公式，未做自动编号，请手工在公式后补「Tab + (n)」。";
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // The position must be after the paragraph start and no later than paragraphEnd + 1.
            // With 100–120, 121 passes, while 100 and 122 are rejected.
            if (position <= paragraphStart || position > paragraphEnd + 1)
            {
                message = "该段含" + label + "，但位置异常（对象端 " + position + "，段范围 " + paragraphStart + "-" + paragraphEnd + "）。未做自动编号。";
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // 段落里除了对象本身和收尾标记以外，还要检查对象之后有没有别的文字——
            // 有的话结构不明确，宁可不弄（例如这段其实是「式(2)右对齐」这种写法）。
            string suffix = string.Empty;
            try
            {
                if (paragraphEnd > position)
                    suffix = Convert.ToString(doc.Range(position, paragraphEnd).Text) ?? string.Empty;
            }
            catch (Exception exs) { Diag.Log("静默忽略 [WordBridge.cs:1103 取不到就按空处理，后面幂等判断会退化为\"直接补编号\"]：" + exs.Message); }
            string plain = suffix.Replace("\t", string.Empty).Replace("\u0001", string.Empty).Replace("\u0002", string.Empty).Trim();
            // Only uppercase letters, digits and dots inside ASCII parentheses are tolerated, such
            // as "(2.1)"; anything else aborts.
            if (plain.Length > 0 && !Regex.IsMatch(plain, @"^\([A-Z0-9.]+\)$"))
            {
                message = "该段在" + label + "之后还有其它文字（“" + plain + "”），结构不明确，未做自动编号。请手工在公式后补「Tab + (n)」。";
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // 已经有编号就不重复补了
            if (CountFormulaSeqFields(doc.Paragraphs[paragraphNumber].Range) == 1 && plain.Length > 0 && Regex.IsMatch(plain, @"^[\(（]" + Regex.Escape(prefix ?? string.Empty) + @"\d{1,4}[\)）]$"))
                return true;

            try
            {
                using (UndoScope.Begin("公式编号（" + label + "）"))
                {
                    // The bookmark name is read before the old tail is deleted, so it is captured
                    // first.
                    string bookmarkName = FindFormulaBookmarkName(doc, paragraphNumber);
                    if (paragraphEnd > position)
                    {
                        // The old tail, such as "\t(3)", is removed so the new field is the only
                        // thing after the object.
                        doc.Range(position, paragraphEnd).Text = string.Empty;
                    }
                    string fieldResult;
                    string insertError;
                    // Returning here still disposes the undo scope through the using block.
                    if (!InsertFormulaNumberField(doc, paragraphNumber, prefix, bookmarkName, out fieldResult, out insertError))
                    {
                        message = insertError;
                        return false;
                    }
                    NormalizeFormulaNumberRun(doc, paragraphNumber);
                }
            }
            catch (Exception exw)
            {
                message = "在" + label + "之后补编号失败：" + exw.Message + "。请手工在公式后补「Tab + (n)」。";
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // If the check itself throws, the error is only logged and the method still returns
            // true, because the write is done.
            try
            {
                // Counts from the range taken at the start are compared with a fresh paragraph
                // range. EQ needs equal field counts; shapes need no fewer in the fresh range.
                int posShape = kind == FormulaKind.EqField ? 0 : Convert.ToInt32(range.InlineShapes.Count);
                int posField = kind == FormulaKind.EqField ? Convert.ToInt32(range.Fields.Count) : 0;
                // The text, trimmed of \r, \a and whitespace, must end in a prefixed 1–4 digit
                // number in ASCII or full-width brackets. For example, prefix "A" matches "(A12)"
                // or "（A12）".
                bool pending = Regex.IsMatch(((string)(Convert.ToString(doc.Paragraphs[paragraphNumber].Range.Text) ?? string.Empty).TrimEnd('\r', '\a')).TrimEnd(), @"[\(（]" + Regex.Escape(prefix ?? string.Empty) + @"\d{1,4}[\)）]$");
                if (kind == FormulaKind.EqField)
                    pending = pending && posField == Convert.ToInt32(doc.Paragraphs[paragraphNumber].Range.Fields.Count);
                else
                    pending = pending && posShape <= Convert.ToInt32(doc.Paragraphs[paragraphNumber].Range.InlineShapes.Count);
                if (!pending)
                {
                    message = "已在" + label + "之后补编号，但事后校验未通过（公式对象或编号位置异常），请目视检查该段。";
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
            catch (Exception exv) { Diag.Log("静默忽略 [WordBridge.cs:1172 校验本身失败不影响已完成的写入]：" + exv.Message); }

            message = null;
            return true;
        }

    }
}
