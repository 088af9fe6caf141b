/*
 * Wraps Word's object model through late-bound dynamic calls to create a document, check whether
 * one is editable, save a copy and read its full path. No method lets an exception escape:
 * failures become false, an empty string or, for the editability check, true. NewDocument and
 * SaveCopyAs log their failures through Diag.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// WordBridge 的 Word 端自包含实现。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 创建并打开新文档；templatePath 若给定则按模板新建。
        /// 成功返回 true；失败返回 false 并写诊断。
        /// </summary>
        public static bool NewDocument(string templatePath, out string error)
        {
            error = null;
            dynamic app = Application;
            // A null Application means Word cannot be reached, so the method stops before making
            // any call on it.
            if (app == null)
            {
                error = "无法访问 " + HostName + "。";
                return false;
            }
            try
            {
                // A null or empty path calls Documents.Add with no argument instead of passing an
                // empty template name.
                if (string.IsNullOrEmpty(templatePath))
                    app.Documents.Add();
                else
                    app.Documents.Add(templatePath);
                return true;
            }
            catch (Exception ex)
            {
                error = "新建文档失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return false;
            }
        }

        /// <summary>文档是否可编辑（未只读且未受限保护）。</summary>
        public static bool IsEditable(object doc)
        {
            try
            {
                dynamic d = doc;
                // A read-only document is rejected before its protection type is read.
                if ((bool)d.ReadOnly) return false;
                // wdNoProtection = -1；其余保护类型视为不可编辑
                return (int)d.ProtectionType == -1;
            }
            catch { return true; } // 取不到状态时不阻断
        }

        /// <summary>另存为副本（保留原文档，不改变其路径）。</summary>
        public static bool SaveCopyAs(object doc, string path)
        {
            try
            {
                dynamic d = doc;
                d.SaveCopyAs(path);
                return true;
            }
            catch (Exception ex)
            {
                // The message is only logged, so callers get false with no reason, unlike
                // NewDocument.
                Diag.Log("WordBridge：另存副本失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>文档完整路径（含文件名）。</summary>
        public static string FullName(object doc)
        {
            // Any failure reading FullName gives an empty string, so callers must treat an empty
            // result as an unknown path.
            try { return Convert.ToString(((dynamic)doc).FullName) ?? string.Empty; }
            catch { return string.Empty; }
        }
    }
}
