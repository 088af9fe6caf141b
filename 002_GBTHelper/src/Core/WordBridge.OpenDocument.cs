/*
 * Opens, hides, closes and edits Word documents through the Application and HostName members of
 * the WordBridge partial class. The methods report problems by returning false or null with a
 * message in error, or in CloseQuietly only by logging, and write the cause with Diag.Log instead
 * of throwing. OpenReadOnly and CloseQuietly form a pair: a template opened read-only with a
 * hidden window stays open until it is closed without saving, which also invalidates the package
 * cache.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using Application   = Microsoft.Office.Interop.Word.Application;
using Bookmark      = Microsoft.Office.Interop.Word.Bookmark;
using Document      = Microsoft.Office.Interop.Word.Document;
using Hyperlink     = Microsoft.Office.Interop.Word.Hyperlink;
using OlHAlign      = Microsoft.Office.Interop.Word.WdParagraphAlignment;
using OlHdrFtr      = Microsoft.Office.Interop.Word.WdHeaderFooterIndex;
using OlHSeq        = Microsoft.Office.Interop.Word.WdFieldType;
using OlOS          = Microsoft.Office.Interop.Word.WdOrientation;
using OlPg          = Microsoft.Office.Interop.Word.WdUnits;
using OlTabAlign    = Microsoft.Office.Interop.Word.WdTabAlignment;
using OlTabLeader   = Microsoft.Office.Interop.Word.WdTabLeader;
using OlThemeColorIndex = Microsoft.Office.Interop.Word.WdThemeColorIndex;
using OlUnderline   = Microsoft.Office.Interop.Word.WdUnderline;
using OlVertical    = Microsoft.Office.Interop.Word.WdCellVerticalAlignment;
using Paragraph     = Microsoft.Office.Interop.Word.Paragraph;
using Range         = Microsoft.Office.Interop.Word.Range;

using Table         = Microsoft.Office.Interop.Word.Table;
namespace GBTHelper.Core
{
    /// <summary>
    /// 宿主和具体文档打开方式的集中适配层。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 打开文档并将其设为当前文档，用于 Word 宿主。
        /// </summary>
        public static bool OpenDocument(string path, out string error)
        {
            error = null;
            // An empty path or a missing file fails here, before any COM call reaches Word.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                error = "文件不存在：" + path;
                return false;
            }
            try
            {
                var app = Application;
                if (app == null) { error = "无法访问 " + HostName + "。"; return false; }
                // Positional arguments are FileName, ConfirmConversions = false and ReadOnly =
                // false, so the document opens editable with no format-conversion prompt.
                dynamic doc = app.Documents.Open(path, false, false);
                if (doc == null) { error = "打开失败：" + path; return false; }
                // A failed Activate is only logged; the document is already open, so the method
                // still returns true.
                try { doc.Activate(); } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3503 doc.Activate() 失败]：" + ex.Message); }
                Diag.Log("WordBridge：已打开文档 " + System.IO.Path.GetFileName(path));
                return true;
            }
            catch (Exception ex)
            {
                error = "打开文档失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return false;
            }
        }

        /// <summary>
        /// 以只读方式打开模板文档并返回宿主文档对象。
        /// </summary>
        public static dynamic OpenReadOnly(string path, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                error = "文件不存在：" + path;
                return null;
            }
            try
            {
                var app = Application;
                if (app == null) { error = "无法访问 " + HostName + "。"; return null; }
                // Here ReadOnly = true and AddToRecentFiles = false, so the template can't be
                // saved over and is left out of Word's recent-files list.
                dynamic doc = app.Documents.Open(path, false, true, false);
                // Failing to hide the window is logged only; the open document is still returned,
                // and it stays open until something such as CloseQuietly closes it.
                try { doc.ActiveWindow.Visible = false; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3541 doc.ActiveWindow.Visible 失败]：" + ex.Message); }
                return doc;
            }
            catch (Exception ex)
            {
                error = "打开模板失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return null;
            }
        }

        /// <summary>
        /// 不保存地关闭临时文档。
        /// </summary>
        public static void CloseQuietly(dynamic doc)
        {
            if (doc == null) return;
            // Argument 0 is wdDoNotSaveChanges, so edits made to a temporary document are
            // discarded.
            try { doc.Close(0); }
            catch (Exception ex) { Diag.Log("WordBridge：关闭临时文档失败：" + ex.Message); }
            // Runs even when Close threw, so the package cache is cleared either way.
            InvalidatePackageCache();
        }

        /// <summary>
        /// 在指定段落后插入分节符。
        /// </summary>
        public static bool InsertSectionBreakAfter(dynamic doc, int paragraphNumber, out string error)
        {
            error = null;
            if (doc == null) { error = "没有打开的文档。"; return false; }
            try
            {
                // Word's Paragraphs collection is 1-based; an out-of-range number throws and is
                // returned through error.
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                // Collapse(0) is wdCollapseEnd, so the break goes after the paragraph instead of
                // replacing its text.
                range.Collapse(0);
                // Break type 2 is wdSectionBreakNextPage, so the new section starts on a new page.
                range.InsertBreak(2);
                return true;
            }
            catch (Exception ex)
            {
                error = "插入分节符失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return false;
            }
        }
    }
}
