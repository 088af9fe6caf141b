/*
 * Closes the open document, patches its file on disk through ApplySkeletonPageNumbersToFile, and
 * reopens it from the same path in the host application. If the patch succeeded, the reopened
 * document's fields, first table of contents and annex entries are refreshed, then it is saved.
 * Failures in closing, refreshing, saving or activating are only logged; a null return with an
 * error message means the document could not be reopened.
 */
using System;
using System.IO;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static object ReopenPatchedFile(dynamic doc, string path,
                                               out bool patched, out string error)
        {
            patched = false;
            error = null;
            try
            {
                if (doc == null || string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    error = "文档或文件不存在，无法重开。";
                    return null;
                }

                dynamic app = Application;
                if (app == null)
                {
                    error = "无法访问 " + HostName + "。";
                    return null;
                }
                // Close(0) discards unsaved changes, so the file is patched as it was last saved.
                // If closing fails, this is logged and patching goes ahead anyway.
                try { doc.Close(0); InvalidatePackageCache(); }
                catch (Exception ex) { Diag.Log("WordBridge：重开前关闭文档失败：" + ex.Message); }

                // The error text may be set here even if reopening later succeeds, so a caller can
                // get a document back together with a non-null error.
                patched = ApplySkeletonPageNumbersToFile(path, out error);

                dynamic reopened = null;
                try
                {
                    reopened = app.Documents.Open(path, false, false);
                }
                catch (Exception ex)
                {
                    // A failed open is retried once; only the second failure writes a message that
                    // tells the user where the file was saved.
                    Diag.Log("WordBridge：重开文档失败，重试一次：" + ex.Message);
                    try
                    {
                        reopened = app.Documents.Open(path, false, false);
                    }
                    catch (Exception ex2)
                    {
                        error = "重开文档失败（" + ex2.Message + "）。文件已保存在 " + path + "，请手动打开。";
                        Diag.Log("WordBridge：" + error);
                    }
                }

                if (reopened == null)
                {
                    if (string.IsNullOrEmpty(error))
                        error = "重开文档失败。文件已保存在 " + path + "，请手动打开。";
                    return null;
                }

                // The refresh runs only after a successful patch. TablesOfContents is one-based,
                // so index 1 is the first table; any others are not updated.
                if (patched)
                {
                    try { reopened.Fields.Update(); }
                    catch (Exception ex) { Diag.Log("WordBridge：重开后更新域失败：" + ex.Message); }
                    try
                    {
                        if (reopened.TablesOfContents.Count > 0)
                            reopened.TablesOfContents[1].Update();
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：重开后更新目次失败：" + ex.Message); }

                    try { CompactAnnexTocEntries(reopened); }
                    catch (Exception ex) { Diag.Log("WordBridge：重开后整理附录条目失败：" + ex.Message); }

                    try { reopened.Save(); }
                    catch (Exception ex) { Diag.Log("WordBridge：重开后保存失败：" + ex.Message); }
                }

                try { reopened.Activate(); }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:5447 reopened.Activate() 失败]：" + ex.Message); }
                Diag.Log("WordBridge：已按原路径重开文档 —— " + Path.GetFileName(path));
                return reopened;
            }
            catch (Exception ex)
            {
                // Any other exception also ends with a null result, and patched keeps whatever
                // value it held when the exception was thrown.
                error = "重开文档失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return null;
            }
        }
    }
}
