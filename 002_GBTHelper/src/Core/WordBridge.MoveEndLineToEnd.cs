/*
 * Moves the paragraph whose formatting holds the end line to the document's end: it finds that
 * paragraph, appends an empty one, copies the paragraph format across, then deletes the original.
 * Failures in copying or deleting are only logged, so true can come back with the move half done.
 */
using System;
using WdUnderline = Microsoft.Office.Interop.Word.WdUnderline;
using System.IO.Compression;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    // Word 辅助（低层 Word 操作）
    internal static partial class WordBridge
    {
        // 把含终结线的段落挪到全文最末（终结线存于段落格式）
        public static bool MoveEndLineToEnd(dynamic doc)
        {
            if (doc == null) { return false; }
            try
            {
                int oldCnt = (int)doc.Paragraphs.Count;
                // 找到含终结线的段落
                int idx = FindEndLineParagraph(doc);
                // A non-positive index returns false, and so does the last paragraph (idx equal to
                // oldCnt), since it already sits at the end.
                if (idx <= 0 || idx >= oldCnt) { return false; }
                // 取终结线段，在文末追加新段
                dynamic src = doc.Paragraphs[idx];
                int insertPos = AppendParagraph(doc, string.Empty, null);
                if (insertPos < 0) { return false; }
                // 复制终结线格式到末尾新段；必须先于删除旧段
                try
                {
                    doc.Paragraphs[insertPos].Range.ParagraphFormat = src.Range.ParagraphFormat;
                }
                catch (Exception ex) { Diag.Log("WordBridge：复制终结线格式失败：" + ex.Message); }
                // 删除原终结线段；失败也继续
                try { src.Range.Delete(); }
                catch (Exception ex) { Diag.Log("WordBridge：删除旧终结线失败：" + ex.Message); }
                Diag.Log("WordBridge：终结线已从第 " + idx + " 段挪到文末");
                return true;
            }
            catch (Exception ex) { Diag.Log("WordBridge：移动终结线失败：" + ex.Message); return false; }
        }
    }

}
