using System;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void BuildMathParagraph(dynamic doc, string formula)
        {
            dynamic range = doc.Range(0, 0);
            dynamic addedRange = doc.OMaths.Add(range);
            // Takes the zone from the range that Add returns, so it is the zone just added
            // wherever it sits in the document.
            dynamic om = addedRange.OMaths[1];
            try { om.Type = 1; } catch (Exception ex) { Diag.Log("静默忽略 [BuildMathParagraph om.Type=1]：" + ex.Message); }
            dynamic mathRange = om.Range;
            mathRange.Text = formula;
            // BuildUp needs the text already in the zone; a failure leaves the linear text in
            // place.
            try { om.BuildUp(); } catch (Exception ex) { Diag.Log("静默忽略 [BuildMathParagraph BuildUp]：" + ex.Message); }
            try { om.Type = 0; } catch (Exception ex) { Diag.Log("静默忽略 [BuildMathParagraph om.Type=0]：" + ex.Message); }
        }
    }
}
