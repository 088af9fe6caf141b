/*
 * Late-bound Word COM helpers that judge caption placement: whether a figure or table sits just
 * above a paragraph, whether a paragraph may hold a table caption, and how to strip caption
 * numbering from figure and table text.
 */
using System;
using System.Text.RegularExpressions;
namespace GBTHelper.Core
{
	internal static partial class WordBridge
	{
		private static bool HasFigureAbove(object doc, int slot)
		{
			// Looks at most two paragraphs up (1-based indexes); for slot 3 it checks 2 then 1,
			// and stops below paragraph 1.
			for (int j = 1; j <= 2; j++)
			{
				int num = slot - j;
				if (num < 1)
				{
					break;
				}
				try
				{
					dynamic range = ((dynamic)doc).Paragraphs[num].Range;
					if (System.Convert.ToInt32(range.InlineShapes.Count) > 0)
					{
						return true;
					}
					// ShapeRange errors are swallowed on their own, so a failure there is not
					// logged once inline shapes were read.
					try
					{
						if (System.Convert.ToInt32(range.ShapeRange.Count) > 0)
						{
							return true;
						}
					}
					catch
					{
					}
				}
				catch (Exception ex)
				{
					Diag.Log("WordBridge：判断上方是否有图失败（第 " + num.ToString() + " 段）：" + ex.Message);
				}
			}
			return false;
		}

		/// <summary>
		/// Empty text counts as usable; other text qualifies by matching a table or continuation
		/// caption, or by its style name.
		/// </summary>
		private static bool IsCaptionSlotUsable(object doc, int paragraphIndex, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return true;
			}
			if (!Patterns.TableCaption.IsMatch(text) && !IsContinuationCaption(text))
			{
				string styleName = GetParagraphStyleName((dynamic)doc, paragraphIndex) ?? string.Empty;
				if (styleName.IndexOf("表标题", StringComparison.Ordinal) < 0 && styleName.IndexOf("表题", StringComparison.Ordinal) < 0)
				{
					return styleName == "GBalritro_表格续";
				}
				return true;
			}
			return true;
		}

		private static bool IsTableRightAbove(object doc, int paragraphIndex)
		{
			try
			{
				if (paragraphIndex < 1)
				{
					return false;
				}
				dynamic document = doc;
				int num = (int)document.Paragraphs[paragraphIndex].Range.Start;
				// Needs two characters before the paragraph to probe; a table in that span means
				// the paragraph directly follows one.
				if (num <= 2)
				{
					return false;
				}
				return (int)document.Range(num - 2, num).Tables.Count > 0;
			}
			catch
			{
				return false;
			}
		}

		private static string ExtractFigureTitle(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			string value = text.Trim();
			Match match = Patterns.FigureCaption.Match(value);
			if (match.Success)
			{
				value = match.Groups["title"].Value.Trim();
			}
			return value;
		}

		private static string ExtractTableTitle(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			string trimmed = text.Trim();
			Match match = Patterns.TableCaption.Match(trimmed);
			if (match.Success)
			{
				trimmed = match.Groups["title"].Value.Trim();
			}
			// Drops a trailing 续 marker in full- or half-width parentheses, so "Title(续)" becomes
			// "Title".
			return Regex.Replace(trimmed, "[（(]续[）)]\\s*$", string.Empty).Trim();
		}
	}
}
