using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Bridge to a paragraph's underlying WordprocessingML (<c>pkg:package</c>), used as an
    /// automatic snapshot/rollback when a formula operation turns out to be unsafe.
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// Restores a paragraph's content from a previously captured package snapshot.
        ///
        /// Returns false (and does nothing) when the snapshot is unavailable or the write itself
        /// fails.
        /// </summary>
        private static bool RestoreParagraphFromXml(dynamic doc, int paragraphNumber, string package)
        {
            if (string.IsNullOrEmpty(package)) return false;
            try
            {
                // Word paragraph indexes are 1-based; an out-of-range number throws and ends in
                // the catch.
                dynamic paragraph = doc.Paragraphs[paragraphNumber];
                int start = Convert.ToInt32(paragraph.Range.Start);
                int end = Convert.ToInt32(paragraph.Range.End);
                // Counted before the delete so the log shows how the restore changed the paragraph
                // total, e.g. 12→12.
                int countBefore = Convert.ToInt32(doc.Paragraphs.Count);
                int lengthBefore = Convert.ToInt32(doc.Content.End);
                // Inserted at the collapsed start of the range the old text occupies, so the
                // snapshot lands where the old paragraph was; if InsertXML throws, the old content
                // is still in place and the catch only logs.
                doc.Range(start, start).InsertXML(package, 0);
                int shift = Convert.ToInt32(doc.Content.End) - lengthBefore;
                // Deleting the whole old range, paragraph mark included, after inserting keeps the
                // snapshot from stacking beside the old content.
                doc.Range(start + shift, end + shift).Delete();
                int paraCount = Convert.ToInt32(doc.Paragraphs.Count);
                Diag.Log("WordBridge：公式段已按 XML 快照回滚（段数 " + countBefore + "→" + paraCount + "）");
                return true;
            }
            catch (Exception ex) { Diag.Log("WordBridge：XML 快照回滚失败：" + ex.Message); return false; }
        }
    }
}
