/*
 * Two late-bound helpers read a Word document through dynamic calls. One logs which section a
 * character position falls in and that section's orientation, but only when tracing is switched
 * on. The other reports whether a section's normalized text is empty. Both catch exceptions
 * instead of throwing.
 */
using System;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;   // ← 关键：宿主是 Word 时用 Word 这套


namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 【诊断】把「某个字符位置属于第几节」及该节的页面方向打到诊断通道。
        /// 只回答绝对位置 → 节号这个确定性事实；本方法不判定任何条文、不推断因果。
        /// 仅当环境变量 GBTHELPER_TRACE_SECTIONS=1 时输出。
        /// </summary>
        private static void TraceSectionAt(object doc, int pos, string tag)
        {
            // 统一经 Diag.Log：仅在设了 GBTHELPER_TRACE_SECTIONS=1 时输出。
            if (System.Environment.GetEnvironmentVariable("GBTHELPER_TRACE_SECTIONS") != "1")
            {
                // Only the exact value "1" enables tracing; an unset variable or any other value
                // returns here before any document call.
                return;
            }
            try
            {
                // A collapsed range at pos is used, and Sections[1].Index gives the number of the
                // section that contains that position.
                int idx = (int)((dynamic)doc).Range(pos, pos).Sections[1].Index;
                // Any orientation other than landscape gets the second label.
                string orient = Convert.ToInt32(((dynamic)doc).Sections[idx]
                    .PageSetup.Orientation) == (int)Word.WdOrientation.wdOrientLandscape ? "横" : "纵";
                Diag.Log("WordBridge：[认节] " + tag + " 位置 " + pos + " → 节" + idx + "（" + orient + "）");
            }
            catch (Exception ex)
            {
                // A read failure is logged with its message and not rethrown.
                Diag.Log("WordBridge：[认节] " + tag + " 位置 " + pos + " 读取失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 判定「指定节」是否是空节：取该节范围的文本，规整后长度为 0 即视为空节。
        /// </summary>
        private static bool IsEmptySection(object doc, int index)
        {
            try
            {
                dynamic section = ((dynamic)doc).Sections[index];
                return Normalize(Convert.ToString(section.Range.Text)).Length == 0;
            }
            catch
            {
                return false;   // 读取异常按「非空节」处理，偏安全。
            }
        }
    }
}
