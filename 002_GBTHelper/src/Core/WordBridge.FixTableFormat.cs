/*
 * Formats the table at the Word selection through late-bound COM calls, inside an EditGate scope
 * on the active document. Whether the table is a cover-layout table decides the path: caption,
 * borders and cell text are touched only for other tables, while centering, header repeat and row
 * breaking apply to every table. Most steps run in their own try, so a refused setting does not
 * stop the rest. Results are collected in done and skipped, and both are joined into message.
 * Returns false only when Word is unreachable, the cursor is outside a table, or an exception
 * reaches the outer catch.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// 通过 Word 对象模型完成编辑动作。
    /// 主机 HostName = Word。
    /// 文档级改动在 EditGate 包住当前 ActiveDocument 的范围内进行。
    /// </summary>
    static partial class WordBridge
    {
        #region 表格规范化（GB/T 1.1 表的格式）

        /// <summary>
        /// 按 GB/T 1.1 规范光标所在表格的格式：
        ///   ① 非封面版式表：规范表题（附录中的表另行处理）；
        ///   ② 表格居中；非浮动表格固定列宽；
        ///   ③ 非封面版式表：套用标准框线；封面版式表保留原有分隔线；
        ///   ④ 首行作为跨页重复的表头、行不跨页断开；
        ///   ⑤ 非封面版式表：规范表内文字。
        /// 完成的项与需要人工核对的项通过 <paramref name="message"/> 返回。
        /// </summary>
        public static bool FixTableFormat(out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null)
            {
                message = "无法访问 " + HostName + "。";
                return false;
            }
            // The using block disposes the gate on every return inside it, including the failure
            // paths.
            using (EditGate(app.ActiveDocument))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    dynamic sel = app.Selection;
                    if ((int)sel.Tables.Count == 0)
                    {
                        message = "光标不在表格里。请把光标放到要规范的表格内再点。";
                        return false;
                    }
                    // Word collections are 1-based, so this takes the first table the selection
                    // touches.
                    dynamic tbl = sel.Tables[1];
                    // 文字环绕的表格视为浮动表格；取不到时按流内表处理。
                    bool isFloatingTable = false;
                    try { isFloatingTable = ((int)tbl.Rows.WrapAroundText) != 0; }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1935 合并单元格时取不到，按流内表处理]：" + ex.Message); }

                    var done = new List<string>();
                    var skipped = new List<string>();
                    // 封面版式表不动表题、框线和表内文字。
                    bool isLayout = IsCoverLayoutTable(doc, tbl);
                    // The annex check is used only by the caption step, so the short-circuit skips
                    // it for layout tables.
                    bool inAnnex = !isLayout && IsTableInAnnex(doc, tbl);
                    if (!isLayout)
                    {
                        // ①：表题
                        FixTableCaptionForTable(doc, tbl, inAnnex, done, skipped);
                    }

                    // ②：表格级
                    try { tbl.Rows.Alignment = 1; done.Add("居中"); }   // wdAlignRowCenter
                    catch (Exception ex) { skipped.Add("居中"); Diag.Log("WordBridge：表格居中被拒：" + ex.Message); }
                    // 浮动表格不改成固定列宽，保持按内容调整。
                    if (isFloatingTable)
                    {
                        Diag.Log("WordBridge：浮动表格（封面表）跳过列宽固定，保持按内容调整");
                    }
                    else
                    {
                        // A failure here is only logged and does not appear in skipped, so the
                        // user is not asked to check it.
                        try { tbl.AllowAutoFit = false; done.Add("列宽固定"); }
                        catch (Exception ex) { Diag.Log("WordBridge：关闭自动调整失败：" + ex.Message); }
                    }
                    // ③：框线。封面版式表整张保留原样。
                    if (isLayout)
                    {
                        skipped.Add("表格框线（该表是封面版式表，保留原有分隔线）");
                    }
                    else
                    {
                        ApplyStandardTableBorders(tbl, done, skipped);
                    }
                    // ④：表头跨页重复、行不跨页
                    try { tbl.Rows[1].HeadingFormat = -1; done.Add("表头跨页重复"); }
                    catch (Exception ex) { skipped.Add("表头跨页重复"); Diag.Log("WordBridge：设置重复表头失败：" + ex.Message); }
                    try { tbl.Rows.AllowBreakAcrossPages = false; done.Add("行不跨页断开"); }
                    catch (Exception ex) { Diag.Log("WordBridge：设置行不跨页失败：" + ex.Message); }
                    // ⑤：表内文字
                    if (!isLayout)
                    {
                        // A count of zero adds nothing to done, though the helper may still have
                        // added entries to skipped.
                        int fmtCells = FormatTableCells(tbl, skipped);
                        if (fmtCells > 0) done.Add("表内文字（小五号宋体、居中、空单元格一字线）");
                    }

                    // For example, done holding 居中 and 列宽固定 yields "已按 GB/T 1.1 规范该表格：居中、列宽固定。",
                    // and any skipped items follow on a new line, joined with semicolons.
                    message = "已按 GB/T 1.1 规范该表格：" + string.Join("、", done.ToArray()) + "。";
                    if (skipped.Count > 0) message += "\r\n需要人工核对：" + string.Join("；", skipped.ToArray()) + "。";
                    return true;
                }
                catch (Exception ex)
                {
                    // Catches errors outside the per-step tries, such as those from the layout or
                    // caption helpers, and also logs the message.
                    message = "规范表格失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }

        #endregion
    }
}
