/*
 * Applies a named style to the active document's current selection inside an edit gate and one
 * undo scope, so a single undo reverts the whole change. The result goes back as a bool, an error
 * message on failure and the style name actually used, which may be the annex variant. Any
 * exception from the style steps is caught at the end and turned into the error text instead of
 * reaching the caller.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 按样式名给当前选区套用样式。选区在附录内且该样式有附录版时，改套附录版。
        /// 字符样式先把选区末尾的段落标记收回，免得整段被改。
        /// 按名字套用失败时，改用样式对象再套一次。
        /// </summary>
        public static bool ApplyStyleToSelection(string styleName, out string error, out string appliedStyleName)
        {
            error = null;
            // Starts as the requested name and is replaced by the resolved name only after the
            // style has been applied, so on failure the caller still sees what was asked for.
            appliedStyleName = styleName;
            dynamic app = Application;
            if (app == null) { error = "无法访问 " + HostName + "。"; return false; }
            using (EditGate(app.ActiveDocument))
            using (UndoScope.Begin("套用「" + styleName + "」"))
            {
                try
                {
                    string target = styleName;
                    string variant = AnnexVariantOf(styleName);
                    // The annex check runs only when a variant exists for this style; otherwise
                    // the requested name is used unchanged.
                    if (variant != null && IsSelectionInAnnex(app.ActiveDocument))
                    {
                        target = variant;
                        Diag.Log("WordBridge：选区在附录内，「" + styleName + "」改套「" + variant + "」");
                    }

                    dynamic selection = app.Selection;
                    dynamic range = selection.Range;

                    // 字符样式：选区以段落标记结尾时，末端收回一个字符
                    if (IsCharacterStyle(app.ActiveDocument, target))
                    {
                        try
                        {
                            // An empty selection, where End equals Start, is left alone because
                            // there is no trailing character to trim.
                            if (Convert.ToInt32(range.End) > Convert.ToInt32(range.Start))
                            {
                                string text = string.Empty;
                                try
                                {
                                    text = Convert.ToString(range.Text);
                                }
                                catch (Exception ex)
                                {
                                    Diag.Log("WordBridge：读取选区文本失败 —— " + ex.Message);
                                }
                                // Example: a selection "abc\r" spanning 0 to 4 ends at 3 after the
                                // trim, so the paragraph mark keeps its own formatting. If reading
                                // the text fails, text stays empty and nothing is trimmed.
                                if (text != null && text.EndsWith("\r", StringComparison.Ordinal))
                                    range.MoveEnd(1, -1);
                            }
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("WordBridge：字符样式选区收缩失败 —— " + ex.Message);
                        }
                    }

                    try
                    {
                        range.Style = target;
                    }
                    catch (Exception ex)
                    {
                        dynamic style = FindStyleByName(app.ActiveDocument, target);
                        if (style == null)
                        {
                            try
                            {
                                int styleCount = (int)app.ActiveDocument.Styles.Count;
                            }
                            catch (Exception countEx)
                            {
                                Diag.Log("静默忽略 [统计样式数量失败]：" + countEx.Message);
                            }
                            style = FindStyleByName(app.ActiveDocument, target);
                        }
                        // The bare throw rethrows the original name-based failure, and the outer
                        // catch turns it into the error message.
                        if (style == null) throw;
                        range.Style = style;
                        Diag.Log("WordBridge：按名字套样式失败，改用样式对象成功 —— " + ex.Message);
                    }

                    appliedStyleName = target;
                    // Numbered heading styles get their numbering indent normalized only after a
                    // successful apply.
                    if (IsNumberedHeadingStyle(target))
                        NormalizeStyleNumberingIndent(app.ActiveDocument, target);

                    Diag.Log("WordBridge：已套用样式 " + target);
                    return true;
                }
                catch (Exception ex)
                {
                    error = "套用样式失败：" + ex.Message;
                    Diag.Log("WordBridge：" + error);
                    return false;
                }
            }
        }
    }
}
