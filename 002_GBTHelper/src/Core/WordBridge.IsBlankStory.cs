using System;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using stdole;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool IsBlankStory(object story)
        {
            try
            {
                // A null Text becomes an empty string.
                string rawText = (string)Convert.ToString(((dynamic)story).Range.Text) ?? string.Empty;
                // Zero-width spaces are stripped before the length test, so a story holding only
                // those counts as blank.
                return Normalize(rawText).Replace("\u200B", string.Empty).Replace("\u00A0", " ").Length == 0;
            }
            catch
            {
                // Any failure reading the story, such as a missing range, counts as blank.
                return true;
            }
        }
    }
}
