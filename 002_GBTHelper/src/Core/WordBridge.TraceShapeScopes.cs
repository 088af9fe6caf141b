/*
 * Logs a one-line diagnostic of how many shapes Word reports for the document body and for two
 * header and two footer slots of every section, but only when an environment variable switches
 * tracing on. Each count is read in its own try, so a count that cannot be read is logged and
 * shows as a marker instead of stopping the trace. A failure outside those guarded reads goes to
 * the outer handler, which logs it with the caller's tag.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Font = Microsoft.Office.Interop.Word.Font;
using Style = Microsoft.Office.Interop.Word.Style;
using VbTriState = Microsoft.Office.Core.MsoTriState;
using WdWord = Microsoft.Office.Interop.Word.WdBuiltinStyle;

namespace GBTHelper.Core
{
    /// <summary>Word 互操作桥接器。</summary>
    internal static partial class WordBridge
    {
        private static void TraceShapeScopes(dynamic doc, string tag)
        {
            // 调试：列出各页眉/页脚的 shapes.Count（仅当环境变量 GBTHELPER_TRACE_SECTIONS=1 时输出）。
            if (Environment.GetEnvironmentVariable("GBTHELPER_TRACE_SECTIONS") != "1") return;
            try
            {
                // -1 stays in the output when the body count cannot be read, so it is not mistaken
                // for a real zero.
                int bodyShapes = -1; try { bodyShapes = (int)doc.Shapes.Count; } catch (Exception exX) { Diag.Log("静默忽略 [WordBridge.cs:4571 (int)doc.Shapes.Count 失败]：" + exX.Message); }
                var sb = new StringBuilder();
                sb.Append("WordBridge：[形状作用域] ").Append(tag)
                  .Append(" doc.Shapes=").Append(bodyShapes);
                // This read is not guarded on its own, so if it throws, the outer catch runs and
                // the partial summary is never logged.
                int secCount = (int)doc.Sections.Count;
                // Word's Sections collection is 1-based, so the loop runs from 1 through Count.
                for (int i = 1; i <= secCount; i++)
                {
                    var s = doc.Sections[i];
                    // "?" stays in the line for each slot whose count throws.
                    string h1 = "?", h3 = "?", f1 = "?", f3 = "?";
                    // Slot 1 is Word's primary header or footer and slot 3 is the even-pages one.
                    try { h1 = Convert.ToString((int)s.Headers[1].Shapes.Count); } catch (Exception exX) { Diag.Log("静默忽略 [WordBridge.cs:4580 Convert.ToString((int)s.Headers[1].Shapes.Count) 失败]：" + exX.Message); }
                    try { h3 = Convert.ToString((int)s.Headers[3].Shapes.Count); } catch (Exception exX) { Diag.Log("静默忽略 [WordBridge.cs:4581 Convert.ToString((int)s.Headers[3].Shapes.Count) 失败]：" + exX.Message); }
                    try { f1 = Convert.ToString((int)s.Footers[1].Shapes.Count); } catch (Exception exX) { Diag.Log("静默忽略 [WordBridge.cs:4582 Convert.ToString((int)s.Footers[1].Shapes.Count) 失败]：" + exX.Message); }
                    try { f3 = Convert.ToString((int)s.Footers[3].Shapes.Count); } catch (Exception exX) { Diag.Log("静默忽略 [WordBridge.cs:4583 Convert.ToString((int)s.Footers[3].Shapes.Count) 失败]：" + exX.Message); }
                    // For example, section 2 with three shapes in its primary header adds " ｜ 节2
                    // 眉1=3 眉3=0 脚1=0 脚3=0".
                    sb.Append(" ｜ 节").Append(i).Append(" 眉1=").Append(h1).Append(" 眉3=").Append(h3)
                      .Append(" 脚1=").Append(f1).Append(" 脚3=").Append(f3);
                }
                Diag.Log(sb.ToString());
            }
            catch (Exception ex) { Diag.Log("WordBridge：[形状作用域] " + tag + " 读取失败：" + ex.Message); }
        }
    }
}
