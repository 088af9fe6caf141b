/*
 * Resets a Word style's automatic numbering and paragraph indents to zero and reports whether
 * anything was written. It first clears the number and text positions of list levels 1 to 7 when
 * the style has a list template. It then reads the point and character-unit indents, and if any is
 * nonzero it zeroes all four. Character-unit reads and writes are each guarded: a failure is
 * logged and skipped.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 归一化样式的自动编号缩进参数。
        /// 返回 true 表示发生过修改。
        /// </summary>
        private static bool NormalizeStyleNumberingIndentCore(dynamic style)
        {
            bool changed = false;

            dynamic listTemplate = style.ListTemplate;
            if (listTemplate != null)
            {
                // Only levels 1 to 7 are visited, and deeper levels keep their positions.
                for (int i = 1; i <= 7; i++)
                {
                    dynamic level = listTemplate.ListLevels.Item(i);

                    // Each value is compared before writing, so a level already at zero is left
                    // untouched and does not set changed.
                    if (Convert.ToDouble(level.NumberPosition) != 0)
                    {
                        level.NumberPosition = 0f;
                        changed = true;
                    }
                    if (Convert.ToDouble(level.TextPosition) != 0)
                    {
                        level.TextPosition = 0f;
                        changed = true;
                    }
                }
            }

            dynamic format = style.ParagraphFormat;
            double left = Convert.ToDouble(format.LeftIndent);
            double firstLine = Convert.ToDouble(format.FirstLineIndent);

            double charLeft = 0;
            double charFirstLine = 0;
            // If the read throws, the value stays 0, so it cannot trigger the reset on its own.
            try
            {
                charLeft = Convert.ToDouble(format.CharacterUnitLeftIndent);
            } catch (Exception ex) { Diag.Log($"静默忽略 [WordBridge.cs:386 Convert.ToDouble(format.CharacterUnitLeftIndent) 失败]：{ex.Message}"); }
            try
            {
                charFirstLine = Convert.ToDouble(format.CharacterUnitFirstLineIndent);
            } catch (Exception ex) { Diag.Log($"静默忽略 [WordBridge.cs:387 Convert.ToDouble(format.CharacterUnitFirstLineIndent) 失败]：{ex.Message}"); }

            // One nonzero value is enough. For example, a first-line indent of 2 characters with
            // zero points still resets all four.
            if (left != 0 || firstLine != 0 || charLeft != 0 || charFirstLine != 0)
            {
                format.LeftIndent = 0f;
                format.FirstLineIndent = 0f;
                // If a character-unit write fails, changed is still set to true because the point
                // indents were written.
                try { format.CharacterUnitLeftIndent = 0; } catch (Exception ex) { Diag.Log($"静默忽略 [WordBridge.cs:392 format.CharacterUnitLeftIndent 失败]：{ex.Message}"); }
                try { format.CharacterUnitFirstLineIndent = 0; } catch (Exception ex) { Diag.Log($"静默忽略 [WordBridge.cs:393 format.CharacterUnitFirstLineIndent 失败]：{ex.Message}"); }
                changed = true;
            }

            return changed;
        }
    }
}
