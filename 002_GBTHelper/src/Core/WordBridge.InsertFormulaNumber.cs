/*
 * Numbers the formula paragraph at the caret in the host word processor, or inserts a new formula
 * paragraph after the current one when the caret is on ordinary text. It picks the annex or body
 * formula style from the annex letter found above the caret and installs the standard styles if
 * that style is missing. It then either hands the paragraph to NumberFormulaParagraph or builds a
 * tab-separated slot and places the caret in it. Edits run inside one undo scope and an edit gate,
 * and results come back as a boolean plus message text.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static bool InsertFormulaNumber(out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null) { message = "无法访问 " + HostName + "。"; return false; }

            using (UndoScope.Begin("公式编号"))
            using (EditGate(app.ActiveDocument))
            {
                try
                {
                    dynamic sel = app.Selection;
                    dynamic doc = app.ActiveDocument;
                    dynamic curPara = sel.Paragraphs[1];
                    dynamic curRange = curPara.Range;
                    int curStart = (int)curRange.Start;
                    string paraStyle = ParagraphStyleName(curRange);

                    // A blank paragraph counts as a formula paragraph, so the caret's own empty
                    // paragraph is reused as the slot instead of a new paragraph being inserted
                    // below it.
                    bool isFormulaPara = HasFormula(curRange)
                                      || IsFormulaParagraph(paraStyle, curRange)
                                      || IsBlankParagraph(curRange);
                    // This flag only changes the final message: a blank slot gets the "type your
                    // formula" hint instead of the number readback.
                    bool isBlankSlot = !HasFormula(curRange) && IsBlankParagraph(curRange);

                    string num = FindAnnexLetterAbove(doc);
                    // The annex can be detected from the paragraph style alone, which is why a
                    // style match with no letter found is refused below rather than numbered with
                    // an empty prefix.
                    bool inAnnex = (num != null) || (paraStyle != null && paraStyle.IndexOf("GBalritro_附录", StringComparison.Ordinal) >= 0);
                    string style = inAnnex ? "GBalritro_附录公式" : "GBalritro_正文公式";
                    // For example, annex letter "A" gives the label "A."; in the body the label is
                    // empty.
                    string label = num == null ? string.Empty : num + ".";

                    if (inAnnex && num == null)
                    {
                        message = "光标在附录内，但附录标识段没有可识别的字母编号（既无自动编号也无字母文本），公式编号请手工编写。";
                        return false;
                    }

                    // The paragraph is found again by its start offset because the numbering
                    // helpers take a paragraph index rather than the range object.
                    int paraNo = IndexOfParagraphByStart(doc, curStart);
                    if (paraNo < 1) { message = "未能定位光标所在段落。"; return false; }

                    // 样式必须存在（安装器已建），否则自动补装——绝不能让编号段落
                    // 保持默认样式、公式跑到页边。
                    try { _ = doc.Styles[style]; }
                    catch
                    {
                        string fixErr = null;
                        int fixedCount = 0;
                        if (!EnsureStandardStyles(doc, out fixedCount, out fixErr))
                        {
                            message = "样式「" + style + "」不存在，且自动安装失败：" + fixErr;
                            return false;
                        }
                    }

                    // A formula that shares its paragraph with prose is rejected before any style
                    // or field is written.
                    if (HasFormula(curRange) && ParagraphHasInlineProse(doc, paraNo))
                    {
                        message = "该公式不是独占一行（嵌在正文中），无法编号。请先把公式单独放到一个段落，再点「公式编号」。";
                        return false;
                    }

                    if (isFormulaPara)
                    {
                        curRange.Style = style;
                        string formNo = null;
                        if (!NumberFormulaParagraph(doc, paraNo, label, out formNo))
                        {
                            // On failure, NumberFormulaParagraph returns its error text through
                            // the same out parameter that otherwise carries the number.
                            message = formNo;
                            return false;
                        }
                        PlaceCaretInFormulaSlot(app, doc, paraNo);
                        // An empty ReadFormulaNumber result falls back to the "updated" wording.
                        message = !isBlankSlot
                            ? "公式编号 " + (ReadFormulaNumber(doc, paraNo).Length > 0 ? ReadFormulaNumber(doc, paraNo) : "已更新")
                              + " 已就位。编号是 SEQ 域：插入/删除公式后随保存、打印或刷新域自动顺延。"
                            : "已就地为公式位：直接敲公式，或按 Alt+= 插入公式对象；填好后再点一次「公式编号」即写入编号（右对齐、点线前导）。";
                        return true;
                    }

                    curRange.InsertParagraphAfter();
                    dynamic formulaPara = NextParagraph(doc, curPara);
                    if (formulaPara == null) { message = "公式段落插入失败：没有取到新段落。"; return false; }
                    int formulaNo = IndexOfParagraphByStart(doc, Convert.ToInt32(formulaPara.Range.Start));
                    if (formulaNo < 1) { message = "公式段落插入失败：新段落定位不到（下标 -1）。"; return false; }
                    dynamic labelRange = formulaPara.Range;
                    labelRange.Style = style;
                    // The tab, space, tab, space prefix gives the new paragraph its tab-separated
                    // positions, which FixFormulaTabs then sets up for paragraph formulaNo before
                    // the caret is placed.
                    labelRange.InsertBefore("\t \t ");
                    FixFormulaTabs(doc, formulaNo);
                    PlaceCaretInFormulaSlot(app, doc, formulaNo);
                    message = "已新建公式段落。光标已落在公式位置：直接敲公式，或按 Alt+= 插入公式对象；填好后再点一次「公式编号」即写入编号（右对齐、点线前导）。";
                    return true;
                }
                catch (Exception ex) { message = "公式编号失败：" + ex.Message; Diag.Log("WordBridge：" + message); return false; }
            }
        }
    }
}
