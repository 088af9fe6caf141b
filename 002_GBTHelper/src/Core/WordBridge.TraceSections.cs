/*
 * When an environment switch is set, builds one log line describing each section of a Word
 * document reached through COM late binding: its orientation, start and end character positions,
 * and up to 12 characters of its text after Normalize. The line goes to Diag.Log, and any
 * exception while reading is logged with the tag instead of being thrown.
 */
using System;
using System.Linq;
using System.Text;

using GBTHelper.Core;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 节表诊断：列出文档当前所有 Section 的方向（横/纵）以及其首尾 Character 索引。
        /// 用于定位"目录方向串改"这类问题。
        /// </summary>
        private static void TraceSections(dynamic doc, string tag)
        {
            // Only the exact value "1" enables tracing, so the method does no COM work when the
            // variable is unset or holds anything else.
            if (System.Environment.GetEnvironmentVariable("GBTHELPER_TRACE_SECTIONS") != "1") return;
            try
            {
                int n = (int)doc.Sections.Count;
                var sb = new System.Text.StringBuilder();
                sb.Append("WordBridge：[节表] ").Append(tag).Append(" 共 ").Append(n).Append(" 节");
                // Word collections are 1-based, so i runs from 1 through n inclusive; a count of
                // zero leaves just the header.
                for (int i = 1; i <= n; i++)
                {
                    dynamic sec = doc.Sections[i];
                    int sStart = (int)sec.Range.Start;
                    int sEnd = (int)sec.Range.End;
                    // Word's landscape value is 1; every other value, portrait 0 included, is
                    // labeled 纵.
                    string orient = Convert.ToInt32(sec.PageSetup.Orientation) == 1 ? "横" : "纵";
                    string firstText = Normalize(Convert.ToString(sec.Range.Text));
                    if (firstText.Length > 12) firstText = firstText.Substring(0, 12);
                    sb.Append(" ｜ 节").Append(i).Append(" ").Append(orient)
                      .Append(" 起").Append(sStart).Append(" 止").Append(sEnd)
                      .Append(" 文「").Append(firstText).Append("」");
                }
                Diag.Log(sb.ToString());
            }
            catch (Exception ex) { Diag.Log("WordBridge：[节表] " + tag + " 读取失败：" + ex.Message); }
        }
    }
}
