/*
 * Guards the numbering of one formula paragraph in a Word document with a snapshot and rollback.
 * The code finds the paragraph, notes whether it holds a formula, and saves its WordOpenXML and
 * the paragraph count. It then hands the work to NormalizeFormulaParagraphCore. If the core
 * throws, or returns false after a formula that was there has gone, RollbackFormulaParagraph is
 * called with the snapshot and the message says whether the rollback worked.
 */
using System;
using System.Linq;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 互操作层。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// Returns false with a message if the paragraph cannot be located; otherwise returns the
        /// core's result and its message, which may be extended.
        /// </summary>
        private static bool NormalizeFormulaParagraph(dynamic doc, int paragraphNumber, string annexPrefix, out string message)
        {
            message = null;
            dynamic range;
            int pStart;
            bool hasField;
            string snapshotXml = null;
            // -1 marks a paragraph count that could not be read; it and a null snapshot are passed
            // on to the core as they are.
            int paragraphCount = -1;
            try
            {
                range = doc.Paragraphs[paragraphNumber].Range;
                pStart = (int)range.Start;
                hasField = HasFormula(range);
            }
            catch (Exception ex)
            {
                message = "公式段定位失败：" + ex.Message;
                return false;
            }

            // === 顶层快照（回滚保险） =======================================
            try
            {
                snapshotXml = Convert.ToString(doc.Paragraphs[paragraphNumber].Range.WordOpenXML);
                paragraphCount = Convert.ToInt32(doc.Paragraphs.Count);
            }
            catch (Exception ex)
            {
                // A failed snapshot is only logged and the work goes on, so any later rollback
                // receives a null snapshot.
                Diag.Log("WordBridge：公式段顶层快照失败（回滚能力受限）：" + ex.Message);
            }

            bool success;
            string outMessage = null;
            try
            {
                success = (bool)NormalizeFormulaParagraphCore(
                    doc, paragraphNumber, pStart, hasField, annexPrefix, snapshotXml, paragraphCount, out outMessage);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：公式段整理异常，按顶层快照回滚：" + ex.Message);
                if ((bool)RollbackFormulaParagraph(doc, paragraphNumber, snapshotXml))
                {
                    message = "公式编号写入失败（已回滚，公式完好）：" + ex.Message;
                }
                else
                {
                    message = "公式编号写入失败：" + ex.Message;
                }
                return false;
            }

            // A false result alone triggers no rollback; only a paragraph that had a formula is
            // checked again.
            if (!success && hasField)
            {
                bool fieldSurvived = false;
                // Any error while reading the paragraph counts as the formula being lost.
                try { fieldSurvived = HasFormula(doc.Paragraphs[paragraphNumber].Range); } catch { fieldSurvived = false; }
                if (!fieldSurvived)
                {
                    if ((bool)RollbackFormulaParagraph(doc, paragraphNumber, snapshotXml))
                    {
                        // If the rollback fails, the core's message is left unchanged.
                        outMessage = (outMessage ?? "公式编号写入失败") + "；已回滚，公式完好。";
                    }
                }
            }
            message = outMessage;
            return success;
        }
    }
}
