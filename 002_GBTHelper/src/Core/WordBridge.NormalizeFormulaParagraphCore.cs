/*
 * Gives one formula paragraph a right-aligned number, using the Word object model through dynamic
 * calls. A paragraph without an Office Math object is classified first. Embedded objects, pictures
 * and EQ fields get the number appended after the object. An unclassifiable paragraph is refused.
 * Plain text is rewritten as a tab plus the text, with its old number tail cut off. A paragraph
 * with an Office Math object is switched to inline, given a leading tab, stripped of its old
 * number tail and given a trailing tab before the number field goes in. Each failing step sets
 * message and returns false, and lost formulas are rolled back from snapshots where possible.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Give one formula paragraph its right-aligned number: a leading tab before the
        /// formula, old number tail removed, trailing tab ensured, number field inserted.
        /// Returns false with a user message when a step fails.
        /// </summary>
        private static bool NormalizeFormulaParagraphCore(object doc, int paragraphNumber, int pStart, bool hasOm, string annexPrefix, string topSnapshot, int topCount, out string message)
        {
            // Starts as null, so a successful path returns with no message.
            message = null;
            dynamic dDoc = doc;
            dynamic para = dDoc.Paragraphs[paragraphNumber];
            dynamic range = para.Range;

            if (!hasOm)
            {
                FormulaKind kind = ClassifyFormula(range);
                if (kind == FormulaKind.Ole || kind == FormulaKind.Picture || kind == FormulaKind.EqField)
                    return AppendNumberAfterObject(dDoc, paragraphNumber, annexPrefix, kind, out message);

                if (kind == FormulaKind.Unknown)
                {
                    message = "无法判断该段公式的类型（宿主不支持对象探测）。为避免破坏内容，未做自动编号。请手工在公式后补「Tab + (n)」。";
                    Diag.Log("WordBridge：" + message);
                    return false;
                }

                // Ends one before the paragraph end, so the paragraph mark stays out of the
                // rewritten text.
                int paraEnd = (int)range.End;
                dynamic body = dDoc.Range(pStart, paraEnd - 1);
                string text = Convert.ToString(body.Text) ?? string.Empty;
                Match tail = Patterns.FormulaNumberTail.Match(text);
                // The tail is cut only when the match ends exactly at the end of the text, so
                // number-like text in the middle is kept.
                if (tail.Success && tail.Index + tail.Length == text.Length)
                    text = text.Substring(0, tail.Index);
                text = text.Trim().Trim('\t');
                // An empty body becomes a single space, so the result is a tab plus a space rather
                // than a lone tab.
                if (text.Length == 0)
                    text = " ";
                // As on the equation path, the number's bookmark name is kept for existing cross-references.
                string plainBookmark = FindFormulaBookmarkName(dDoc, paragraphNumber);
                body.Text = "\t" + text;

                string plainFieldCode = null;
                string plainFieldError = null;
                if (!InsertFormulaNumberField(dDoc, paragraphNumber, annexPrefix, plainBookmark, out plainFieldCode, out plainFieldError))
                {
                    message = plainFieldError;
                    return false;
                }
                NormalizeFormulaNumberRun(dDoc, paragraphNumber);
                return true;
            }

            // Only the first Office Math object in the paragraph is handled.
            dynamic omath = range.OMaths[1];
            try
            {
                // OMath.Type: 0 = display, 1 = inline; switch display formulas to inline in place.
                if (Convert.ToInt32(omath.Type) == 0)
                    omath.Type = 1;
            }
            catch (Exception typeEx)
            {
                // Falls back to a range test: math ending at the paragraph end minus its mark
                // counts as display. For example, a paragraph ending at 120 with math ending at
                // 119 gives displayLike true.
                Diag.Log("WordBridge：OMath.Type 不可用（" + typeEx.Message + "），按范围启发式判断");
                bool displayLike;
                try
                {
                    displayLike = (int)omath.Range.End >= (int)range.End - 1;
                }
                catch
                {
                    displayLike = false;
                }
                if (displayLike)
                {
                    message = "当前公式是显示版式，且宿主不支持公式行内化（OMath.Type 不可写），编号无法排到行右。请在 WPS/Word 中把公式改为行内版式后重试。";
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }

            string tabError = null;
            // The package-level insert is tried first. If it fails, the paragraph must still hold
            // a formula and the paragraph count must equal topCount before direct edits are
            // allowed.
            if (!TryInsertLeadingTabByPackage(dDoc, paragraphNumber, out tabError))
            {
                bool intact;
                try
                {
                    // A count different from topCount shows that the failed attempt split or
                    // merged paragraphs.
                    intact = HasFormula(dDoc.Paragraphs[paragraphNumber].Range) && Convert.ToInt32(dDoc.Paragraphs.Count) == topCount;
                }
                catch
                {
                    intact = false;
                }
                if (!intact)
                {
                    if (RollbackFormulaParagraph(dDoc, paragraphNumber, topSnapshot))
                        message = "前导制表位写入失败（已回滚，公式完好）：" + tabError + "；请重试，或手工在公式前按一次 Tab。";
                    else
                        message = "前导制表位写入失败且未能恢复段落：" + tabError + "；请按 Ctrl+Z 撤销后重试。";
                    Diag.Log("WordBridge：" + message);
                    return false;
                }

                // Reached only when the failed attempt left the paragraph intact.
                Diag.Log("WordBridge：包级前导 Tab 插入失败，改走拆段合并：" + tabError);
                int omStart = pStart;
                string snapshotXml = null;
                try
                {
                    // Taken before any direct edit. If it stays null, the XML restore below is
                    // skipped.
                    snapshotXml = Convert.ToString(range.WordOpenXML);
                }
                catch (Exception snapEx)
                {
                    Diag.Log("WordBridge：公式段 XML 快照失败（回滚能力受限）：" + snapEx.Message);
                }

                try
                {
                    // Paragraph, range and math are fetched again, because the failed package
                    // attempt may have moved positions.
                    para = dDoc.Paragraphs[paragraphNumber];
                    range = para.Range;
                    omath = range.OMaths[1];
                    omStart = (int)omath.Range.Start;
                    dynamic lead = dDoc.Range(pStart, omStart);
                    string leadText = Convert.ToString(lead.Text) ?? string.Empty;
                    // A lead that already starts with a tab is left alone, so repeated runs do not
                    // stack tabs.
                    if (!leadText.StartsWith("\t"))
                    {
                        if (omStart > pStart)
                        {
                            // Text sits before the formula, so the tab goes at the paragraph
                            // start.
                            range.InsertBefore("\t");
                        }
                        else
                        {
                            // The formula starts the paragraph. A new paragraph is inserted before
                            // it, and paragraphNumber then points at that empty paragraph. It
                            // receives the tab, and deleting its last character (its mark) joins
                            // it back, leaving the tab ahead of the formula.
                            dDoc.Paragraphs[paragraphNumber].Range.InsertParagraphBefore();
                            int newStart = Convert.ToInt32(dDoc.Paragraphs[paragraphNumber].Range.Start);
                            dDoc.Range(newStart, newStart).InsertAfter("\t");
                            int newEnd = Convert.ToInt32(dDoc.Paragraphs[paragraphNumber].Range.End);
                            dDoc.Range(newEnd - 1, newEnd).Delete();
                        }
                    }
                }
                catch (Exception insertEx)
                {
                    // Insert errors are only logged; the survival check below decides the outcome.
                    Diag.Log("WordBridge：公式前导制表位插入异常：" + insertEx.Message);
                }

                try
                {
                    if (!HasFormula(dDoc.Paragraphs[paragraphNumber].Range))
                    {
                        Diag.Log("WordBridge：前导制表位步骤把公式弄丢了，按 XML 快照回滚");
                        // Even when the XML restore succeeds, the method returns false, because no
                        // leading tab was added.
                        if (snapshotXml != null && RestoreParagraphFromXml(dDoc, paragraphNumber, snapshotXml))
                        {
                            message = "公式已保留，但无法为它插入前导制表位（宿主拒绝了该操作）。编号仍会排在行右；如需公式居中，请手工在公式前按一次 Tab。";
                            Diag.Log("WordBridge：" + message);
                            return false;
                        }
                        message = "公式在插入前导制表位时丢失，且快照回滚失败。请在“撤销”（Ctrl+Z）中恢复，或改用 XML 方案重试。";
                        Diag.Log("WordBridge：" + message);
                        return false;
                    }
                }
                catch (Exception checkEx)
                {
                    Diag.Log("WordBridge：公式存活校验失败：" + checkEx.Message);
                    // A failed survival check itself falls back to the caller's top-level
                    // snapshot.
                    if (RollbackFormulaParagraph(dDoc, paragraphNumber, topSnapshot))
                        message = "公式编号写入失败（已回滚，公式完好），前导制表位校验异常：" + checkEx.Message;
                    else
                        message = "公式编号写入失败，前导制表位校验异常：" + checkEx.Message + "；请按 Ctrl+Z 撤销后重试。";
                    return false;
                }
            }

            // Read before the old tail is removed, so the new field can reuse the existing name
            // and keep cross-references working.
            string bookmarkName = FindFormulaBookmarkName(dDoc, paragraphNumber);

            string removeError = null;
            if (!RemoveFormulaNumberTail(dDoc, paragraphNumber, out removeError))
            {
                message = "清理旧公式编号失败：" + removeError;
                return false;
            }

            // Tail removal is verified, because it can take the formula with it.
            if (!HasFormula(dDoc.Paragraphs[paragraphNumber].Range))
            {
                Diag.Log("WordBridge：清理旧编号后公式丢失，按顶层快照回滚");
                if (RollbackFormulaParagraph(dDoc, paragraphNumber, topSnapshot))
                    message = "清理旧编号时公式丢失，已回滚到编号前的状态，公式完好；请重试或手工编写编号。";
                else
                    message = "清理旧编号时公式丢失，且回滚失败；请按 Ctrl+Z 撤销后重试。";
                return false;
            }

            string trailingError = null;
            // The trailing tab separates the formula from the number that follows it.
            if (!TryEnsureTrailingFormulaTabByPackage(dDoc, paragraphNumber, out trailingError))
            {
                message = "无法在公式后建立编号分隔位：" + trailingError;
                return false;
            }

            string fieldCode = null;
            string fieldError = null;
            if (!InsertFormulaNumberField(dDoc, paragraphNumber, annexPrefix, bookmarkName, out fieldCode, out fieldError))
            {
                message = fieldError;
                return false;
            }

            // Run formatting is applied only after the field was inserted successfully.
            NormalizeFormulaNumberRun(dDoc, paragraphNumber);
            return true;
        }
    }
}
