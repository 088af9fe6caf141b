/*
 * An immutable pair of a paragraph's text and style name, both set once by the constructor.
 */
namespace GBTHelper.Core
{
    internal sealed class ParagraphSeed
    {
        public readonly string Text;
        public readonly string Style;

        public ParagraphSeed(string text, string style)
        {
            Text = text;
            Style = style;
        }
    }
}
