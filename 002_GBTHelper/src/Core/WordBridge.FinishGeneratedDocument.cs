/*
 * Finishes a generated Word document and reads the standard name back from its cover paragraph.
 * FinishGeneratedDocument normalizes the cover name control, hooks document events, then checks
 * writability and returns a user-facing status message. ReadStandardName returns null with a hint
 * whenever the name is missing or still placeholder text.
 */
using System;


namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {

        public static string FinishGeneratedDocument(object doc)
        {
            // A null document yields a message rather than an exception.
            if (doc == null) return "生成后无法访问文档，未能确认可编辑状态。";

            string lockNote;
            bool writable;
            // Each preparation step has its own try, so a failure is only logged and the
            // writability check still runs.
            try
            {
                NormalizeCoverNameControl(doc);
            }
            catch (Exception ex)
            {

                Diag.Log("WordBridge：收尾归一封面名称控件失败：" + ex.Message);
            }

            try
            {
                HookDocumentEvents(doc);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：收尾订阅内容控件事件失败：" + ex.Message);
            }

            writable = EnsureWritable(doc, out lockNote);

            Diag.Log("WordBridge：生成收尾 —— 文档" + (writable ? "可写（未受保护）" : ("受保护：" + lockNote)));

            // When EnsureWritable reports protection, the lock note it filled in becomes the
            // returned message.
            if (!writable) return lockNote;
            return "封面与正文都可以自由编辑（本版本不锁定文档，也没有任何密码）。";
        }





        public static string ReadStandardName(object doc, out string hint)
        {
            hint = null;
            try
            {
                if (doc == null)
                {
                    hint = "当前没有打开的文档。";
                    return null;
                }
                int p = FindParagraph(doc, "GBalritro_文件名称", null);
                // The code treats any result of zero or less as "paragraph not found".
                if (p <= 0)
                {
                    hint = "封面没有「GBalritro_文件名称」这一行，取不到标准名称。";
                    return null;
                }
                string title = Normalize(GetParagraphText(doc, p));
                // Text that is empty, contains either prompt phrase, or starts with the name label
                // counts as unfilled placeholder.
                if (title.Length == 0
                    || title.IndexOf("此处填写", StringComparison.Ordinal) >= 0
                    || title.IndexOf("点击此处", StringComparison.Ordinal) >= 0
                    || title.IndexOf("标准名称", StringComparison.Ordinal) == 0)
                {
                    hint = "封面「GBalritro_文件名称」还是占位提示，请先填上真正的标准名称。";
                    return null;
                }
                return title;
            }
            catch (Exception ex)
            {
                // Any failure is turned into a hint and logged, and null is returned.
                hint = "读取标准名称失败：" + ex.Message;
                Diag.Log("WordBridge：" + hint);
                return null;
            }
        }

    }
}
