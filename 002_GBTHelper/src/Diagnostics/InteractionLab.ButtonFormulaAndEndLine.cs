/*
 * Two lab button actions that each move the selection with EndKey(6), call a WordBridge insert
 * helper, and turn its success flag and reply into a ✔ or ✗ status string.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
    internal static partial class InteractionLab {
        
        private sealed partial class LabButtonContext
        {
            internal string InsertNumberedFormula()
            {
                app.Selection.EndKey(6);
                dynamic selection = app.Selection;
                selection.TypeParagraph();
                // The equation is added on the new paragraph's range first, so the typed text goes
                // inside it.
                selection.OMaths.Add(selection.Range);
                selection.TypeText("x+1");
                string reply;
                bool numbered = WordBridge.InsertFormulaNumber(out reply);
                // Counted after numbering, so the total includes any field the numbering added.
                int fieldCount = Convert.ToInt32(doc.Fields.Count);
                if (!numbered)
                {
                    // On failure reply carries the error text.
                    return "✗ " + reply;
                }
                return "✔ 域数 " + fieldCount + "：" + reply;
            }

            internal string InsertEndLineAtEnd()
            {
                app.Selection.EndKey(6);
                string reply = null;
                // Both outcomes append reply.
                return (WordBridge.InsertEndLine(doc, out reply) ? "✔ " : "✗ ") + reply;
            }
        }
    }
}
