/*
 * Numbers the caption of each table in a Word document, then overwrites the paragraph just before
 * that table with a fixed name, logging any failure and moving on.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        private static void NumberAllCaptions(dynamic doc, dynamic app)
        {
            int tCount = (int)doc.Tables.Count;
            for (int i = 1; i <= tCount; i++)
            {
                try
                {
                    dynamic tbl = doc.Tables[i];
                    // NumberTableCaption is given no table, so this selection is what points it at
                    // table i.
                    tbl.Range.Select(); // 打在表内任意单元格
                    string newName;
                    bool ok = WordBridge.NumberTableCaption(out newName);
                    // Counts paragraphs from the document start to the table, e.g. five gives p =
                    // 5, the caption line directly above.
                    int p = (int)doc.Range(0, (int)tbl.Range.Start).Paragraphs.Count; // 表之前段落数
                    if (ok)
                        WordBridge.SetParagraphText(doc, p, "技术指标"); // 用合理名称覆盖占位符
                    else
                        Log("第 " + i + " 张表编号失败：" + newName);
                }
                catch (Exception ex)
                {
                    // Caught per table so one failure doesn't stop the rest.
                    Log("第 " + i + " 张表编号异常：" + ex.Message);
                }
            }
        }
    }
}
