/*
 * Rolls a formula paragraph back to a saved snapshot and reports the outcome as a bool, turning
 * any restore failure into a logged false.
 */
using GBTHelper.Core;
using System;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using System.IO.Compression;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool RollbackFormulaParagraph(dynamic doc, int paragraphNumber, string snapshot)
        {
            // With a null or empty snapshot there is nothing to restore, so the document is left
            // untouched.
            if (string.IsNullOrEmpty(snapshot))
            {
                return false;
            }

            try
            {
                return RestoreParagraphFromXml(doc, paragraphNumber, snapshot);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：公式段快照回滚失败：" + ex.Message);
                return false;
            }
        }
    }
}
