using System;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class AllButtonsLab
    {
        private static void EnsureLabDoc(object app, object doc, int baseDocs)
        {
            dynamic labDoc = doc;
            try
            {
                dynamic wordApp = app;
                int docCount = Convert.ToInt32(wordApp.Documents.Count);
                // Tidy only when more documents are open than the baseline, which is counted as at
                // least one.
                if (docCount > Math.Max(baseDocs, 1))
                {
                    // Word lists the newest document first, so the first (docCount - baseline)
                    // indexes hold the documents opened since the baseline was counted; those open
                    // before it are never touched. Walk down so that closing a document does not
                    // shift the indexes of the ones still to visit.
                    for (int i = docCount - Math.Max(baseDocs, 1); i >= 1; i--)
                    {
                        dynamic candidate = wordApp.Documents[i];
                        bool shouldClose = false;
                        try
                        {
                            shouldClose = (Convert.ToInt32(candidate.Paragraphs.Count) == Convert.ToInt32(labDoc.Paragraphs.Count)) &&
                                (Convert.ToInt32(candidate.Sections.Count) == Convert.ToInt32(labDoc.Sections.Count));
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("allbuttons：比对文档失败 —— " + ex.Message);
                        }

                        // Documents whose paragraph or section counts differ are closed, and so is
                        // any document whose comparison threw. The lab document always matches
                        // itself, so it is kept.
                        if (!shouldClose)
                        {
                            try
                            {
                                // 0 means close without saving changes.
                                candidate.Close(0);
                            }
                            catch (Exception ex)
                            {
                                Diag.Log("allbuttons：关闭临时文档失败 —— " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("allbuttons：整理文档列表失败 —— " + ex.Message);
            }

            // Runs even if tidying failed.
            try
            {
                GBTHelper.Core.WordBridge.MakeActive(labDoc);
            }
            catch (Exception ex)
            {
                Diag.Log("allbuttons：切回实验室文档失败 —— " + ex.Message);
            }
        }
    }
}
