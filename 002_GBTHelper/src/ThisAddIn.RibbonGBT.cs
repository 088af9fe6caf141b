/*
 * Ribbon button callbacks for a Word add-in, each a thin wrapper that hands the work to a
 * WordBridge method returning success plus a message through an out parameter. On success the
 * message goes only to the Diag log; on failure it is shown through ShowInfo, and any exception is
 * caught and passed to ShowError under the same title. Most handlers first require an active
 * document, while two are gated by GuardBusy instead. These handlers keep no state of their own,
 * so each click is handled independently.
 */
using GBTHelper.Core;
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.Office.Core;
using MsoElementType = Microsoft.Office.Core.MsoElementType;
using MsoTriState = Microsoft.Office.Core.MsoTriState;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// When GuardBusy returns true the click is dropped before any work starts. There is no
        /// active-document check here, so the no-document case is not intercepted as it is in the
        /// other handlers.
        /// </summary>
        public void OnUpdateFormulaReferences(IRibbonControl control)
        {
            if (GuardBusy("更新公式引用")) return;
            try
            {
                if (WordBridge.UpdateFormulaReferences(out var msg))
                    Diag.Log("OnUpdateFormulaReferences：" + msg);
                else
                    ShowInfo("更新公式引用", msg);
            }
            catch (Exception ex) { ShowError("更新公式引用", ex); }
        }
        public void OnInsertShizhong(IRibbonControl control)
        {
            try
            {
                // The document is only tested for null and not passed on. Checking it before the
                // bridge call means that with no open file the user gets a prompt and the bridge
                // method is never invoked.
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("式中说明", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.InsertShizhong(out var msg)) Diag.Log("OnInsertShizhong：" + msg);
                else ShowInfo("式中说明", msg);
            }
            catch (Exception ex) { ShowError("式中说明", ex); }
        }

        public void OnTableFix(Microsoft.Office.Core.IRibbonControl control)
        {
            // The busy guard sits before the try block, so an exception thrown by GuardBusy itself
            // is not caught by this handler.
            if (GuardBusy("修正表格")) return;
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("修正表格", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                // Unlike the other handlers, a successful fix is both shown to the user and
                // logged, so the result message reaches the user whichever way the call goes.
                if (WordBridge.FixTableFormat(out var msg)) { ShowInfo("修正表格", msg); Diag.Log("OnTableFix：" + msg); }
                else ShowInfo("修正表格", msg);
            }
            catch (Exception ex) { ShowError("修正表格", ex); }
        }
        public void OnTableSplit(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("拆分表格", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.SplitTableForContinuation(out var msg)) Diag.Log("OnTableSplit：" + msg);
                else ShowInfo("拆分表格", msg);
            }
            catch (Exception ex) { ShowError("拆分表格", ex); }
        }
        public void OnFigureNumber(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("图编号", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.NumberFigureCaption(out var msg)) Diag.Log("OnFigureNumber：" + msg);
                else ShowInfo("图编号", msg);
            }
            catch (Exception ex) { ShowError("图编号", ex); }
        }
        public void OnTableNumber(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("表编号", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.NumberTableCaption(out var msg)) Diag.Log("OnTableNumber：" + msg);
                else ShowInfo("表编号", msg);
            }
            catch (Exception ex) { ShowError("表编号", ex); }
        }
        public void OnTableContinue(Microsoft.Office.Core.IRibbonControl control)
        {
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("表格续", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.ContinueTableCaption(out var msg)) Diag.Log("OnTableContinue：" + msg);
                else ShowInfo("表格续", msg);
            }
            catch (Exception ex) { ShowError("表格续", ex); }
        }
        public void OnInsertTableFootnote(IRibbonControl control)
        {
            // Exceptions from any step in the try, including ActiveDocument, are reported under
            // the same title used for the info messages.
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("表格脚注", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                if (WordBridge.InsertTableFootnote(out var msg)) Diag.Log("OnInsertTableFootnote：" + msg);
                else ShowInfo("表格脚注", msg);
            }
            catch (Exception ex) { ShowError("表格脚注", ex); }
        }
    }
}
