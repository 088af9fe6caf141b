/*
 * Builds a scratch Word document with one captioned table and applies the table-format routine
 * under test. It then checks that the header cell and the first body cell both use 宋体 at 9 points,
 * and closes the document whatever the outcome.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 表格公式 / 单元格域 / 不可编辑 / 标准格式带 三块能力的实测。
    /// </summary>
    internal static partial class TableFormulaLab
    {
        private static void T4_HeaderFont(dynamic app)
        {
            Log("==== T4 表头字体字号 ====");
            // Declared outside the try so the finally block can reach it.
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                InstallStyles(doc);
                BuildTableWithCaption(doc, "表头字号测试", 1);
                WordBridge.FixTableFormatForTest(doc, 1);

                dynamic tbl = TableAt(doc, 1);
                string hdr = CellFont(tbl, 1, 1);
                string body = CellFont(tbl, 2, 1);

                Log("     表头单元格字体 = " + hdr);
                Log("     表体单元格字体 = " + body);
                // These are substring matches on CellFont's text, so that text must contain
                // "size=9" and the font name.
                Check("T4 表头为小五号（9 磅）", hdr.Contains("size=9"), hdr);
                Check("T4 表头为宋体", hdr.Contains("宋体"), hdr);
                Check("T4 表体为小五号宋体", body.Contains("size=9") && body.Contains("宋体"), body);
            }
            catch (Exception ex) { Fail("T4 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
