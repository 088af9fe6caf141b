/*
 * Passes a document and the Application value to EnsureActive, and returns without doing anything
 * when either is null.
 */
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static void MakeActive(dynamic doc)
        {
            if (doc == null)
                return;

            dynamic app = Application;
            if (app == null)
                return;

            EnsureActive(app, doc);
        }
    }
}
