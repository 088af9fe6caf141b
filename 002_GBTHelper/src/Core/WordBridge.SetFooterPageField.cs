/*
 * Fills one Word section footer with only a PAGE field, right-aligned on odd pages and
 * left-aligned on even ones.
 */
namespace GBTHelper.Core
{
	internal static partial class WordBridge
	{
		private static void SetFooterPageField(dynamic section, int which, bool evenPage)
		{
			int alignment = ((!evenPage) ? 2 : 0);
			dynamic footer = section.Footers[which];
			// Unlinking before clearing stops the edit reaching the previous section's footer.
			footer.LinkToPrevious = false;
			footer.Range.Text = string.Empty;
			dynamic pageRange = footer.Range.Paragraphs[1].Range.Duplicate;
			// Collapse(1) moves to the range start so the field is inserted rather than
			// overwriting text.
			pageRange.Collapse(1);
			pageRange.Fields.Add(pageRange, -1, "PAGE  \\* MERGEFORMAT", false);
			footer.Range.ParagraphFormat.Alignment = alignment;
			if (evenPage)
			{
				footer.Range.ParagraphFormat.LeftIndent = 11.35f;
				footer.Range.ParagraphFormat.RightIndent = 0f;
				return;
			}
			footer.Range.ParagraphFormat.RightIndent = 11.35f;
			footer.Range.ParagraphFormat.LeftIndent = 0f;
		}
	}
}
