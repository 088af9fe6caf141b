/*
 * Normalizes a page-kind string and sends it to one of seven page-insertion routines, all run
 * inside an edit gate on the document. Success and a message come back through the return value
 * and the out parameter. Exceptions are logged and turned into a false result.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 「插入页面」功能的实现：插入按国标要求排版的页面。
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 插入一页：封面、目录、前言、引言、正文、附录、参考文献。
        /// </summary>
        public static bool InsertPage(dynamic doc, string kind, TemplateInfo coverTemplate, out string message)
        {
            message = null;
            if (doc == null) { message = "没有打开的标准文件。"; return false; }

            // A null kind becomes empty and falls to the default case; trimming and lowercasing
            // let " Cover " match "cover".
            string k = (kind ?? string.Empty).Trim().ToLowerInvariant();
            // The gate is disposed on every exit, including the default-case return and the catch
            // path.
            using (WordBridge.EditGate(doc))
            {
                try
                {
                    bool ok;
                    switch (k)
                    {
                        case "cover":        ok = InsertCoverPage(doc, coverTemplate, out message); break;
                        case "toc":          ok = InsertTocPage(doc, out message); break;
                        case "foreword":     ok = InsertForewordPage(doc, out message); break;
                        case "intro":        ok = InsertIntroPage(doc, out message); break;
                        case "body":         ok = InsertBodyPage(doc, out message); break;
                        case "annex":        ok = InsertAnnexPage(doc, out message); break;
                        case "bibliography": ok = InsertBibliographyPage(doc, out message); break;
                        // The message quotes the caller's original, untrimmed kind.
                        default: message = "未识别的页面类型：" + kind; return false;
                    }
                    if (ok)
                    {
                        // Only annex and bibliography insertions also move the end line to the
                        // document's end.
                        if (k == "annex" || k == "bibliography")
                            WordBridge.MoveEndLineToEnd(doc);
                        WordBridge.HideParagraphMarks();
                    }
                    return ok;
                }
                catch (Exception ex)
                {
                    // Replaces any message the routine had already set.
                    message = "插入页面时出错：" + ex.Message;
                    Diag.Log("SkeletonBuilder：" + message);
                    return false;
                }
            }
        }

    }
}
