/*
 * Reads a named Word style's paragraph and font settings from the active document into a
 * BodyTarget, returning null when no document is open or any read fails.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        #region ============ 正文样式格式提取 ============

        private BodyTarget ReadBodyTarget(string bodyStyle)
        {
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null) return null;
                // An unknown style name makes this lookup throw, which the outer catch turns into
                // null.
                dynamic body = doc.Styles[bodyStyle];
                dynamic bf = body.ParagraphFormat;

                BodyTarget t = new BodyTarget();
                // Values are copied as Word reports them: enum numbers for the alignment and
                // spacing rule, and points for indents and spacing.
                t.Alignment = Convert.ToInt32(bf.Alignment);
                t.LeftIndent = Convert.ToSingle(bf.LeftIndent);
                t.FirstLineIndent = Convert.ToSingle(bf.FirstLineIndent);
                t.SpaceBefore = Convert.ToSingle(bf.SpaceBefore);
                t.SpaceAfter = Convert.ToSingle(bf.SpaceAfter);
                t.LineSpacingRule = Convert.ToInt32(bf.LineSpacingRule);
                t.LineSpacing = Convert.ToSingle(bf.LineSpacing);

                // 字体：名称可能是 "" 或 null
                string fname = Convert.ToString(body.Font.NameFarEast);
                // The East Asian font name is preferred, and the Latin Name is used when it comes
                // back null or empty.
                if (string.IsNullOrEmpty(fname))
                {
                    fname = Convert.ToString(body.Font.Name);
                }
                t.FontName = fname;

                // A size that cannot be read is stored as 0, so the other values are kept.
                try { t.FontSize = Convert.ToSingle(body.Font.Size); }
                catch { t.FontSize = 0f; }

                return t;
            }
            catch (Exception e)
            {
                // A null return tells the caller to skip this one check.
                Diag.Log("CheckEngine：读取正文样式格式失败（跳过本条）：" + e.Message);
                return null;
            }
        }

        #endregion
    }
}
