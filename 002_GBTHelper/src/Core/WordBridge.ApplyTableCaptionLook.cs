/*
 * Applies table-caption formatting to a single paragraph of a Word document through late-bound COM
 * calls, logging each failed property through Diag.Log instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.IO.Compression;
using Microsoft.Office.Interop.Word;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Tools.Ribbon;

namespace GBTHelper.Core
{
    /// <summary>
    /// 反射/COM 对接层。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 把第 N 段设为表题外观：黑体 10.5 号、不加粗、居中、无缩进、
        /// 段前段后各 6pt，并与下段同页，避免表题单独停在页尾。
        /// 仅影响外观，不影响编号。各项失败静默记录，不影响后续。
        /// </summary>
        private static void ApplyTableCaptionLook(dynamic doc, int paragraphIndex)
        {
            // The outer guard catches failures in reaching the paragraph itself, such as an index
            // outside Word's 1-based Paragraphs range, or an error in fetching ParagraphFormat.
            try
            {
                dynamic range = doc.Paragraphs[paragraphIndex].Range;
                // Each property sits in its own try so that one rejected setting is logged and the
                // rest are still applied.
                try { range.Font.Name = "黑体"; } catch (Exception ex) { Diag.Log("静默忽略 [表题字体]：" + ex.Message); }
                // Name alone covers Latin text, while NameFarEast sets the font used for Chinese
                // characters.
                try { range.Font.NameFarEast = "黑体"; } catch (Exception ex) { Diag.Log("静默忽略 [表题中文字体]：" + ex.Message); }
                try { range.Font.Size = 10.5f; } catch (Exception ex) { Diag.Log("静默忽略 [表题字号]：" + ex.Message); }
                // Word COM treats 0 as false.
                try { range.Font.Bold = 0; } catch (Exception ex) { Diag.Log("静默忽略 [表题加粗]：" + ex.Message); }
                dynamic pf = range.ParagraphFormat;
                // A value of 1 is Word's centred alignment.
                try { pf.Alignment = 1; } catch (Exception ex) { Diag.Log("静默忽略 [表题居中]：" + ex.Message); }
                try { pf.LeftIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [表题左缩进]：" + ex.Message); }
                try { pf.FirstLineIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [表题首行]：" + ex.Message); }
                // Zeroing the character-unit first-line indent as well stops an indent set in
                // character units from remaining after FirstLineIndent is cleared.
                try { pf.CharacterUnitFirstLineIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [表题首行字符]：" + ex.Message); }
                try { pf.SpaceBefore = 6f; } catch (Exception ex) { Diag.Log("静默忽略 [表题段前]：" + ex.Message); }
                try { pf.SpaceAfter = 6f; } catch (Exception ex) { Diag.Log("静默忽略 [表题段后]：" + ex.Message); }
                // Word COM uses -1 for true.
                try { pf.KeepWithNext = -1; } catch (Exception ex) { Diag.Log("静默忽略 [表题与下段同页]：" + ex.Message); }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：表题外观设置失败（不影响编号）：" + ex.Message);
            }
        }
    }
}
