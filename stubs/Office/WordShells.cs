// Stand-in for Word's object model (Microsoft.Office.Interop.Word). Not Word itself.
namespace Microsoft.Office.Interop.Word
{
    public partial class Application { }
    public partial class Document { }
    public partial class Range { }
    public partial class Paragraph { }
    public partial class Table { }
    public partial class Cell { }
    public partial class Font { }
    public partial class Style { }
    public partial class Selection { }
    public partial class Window { }
    public partial class Bookmark { }
    public partial class Hyperlink { }
    public partial class ContentControl { }
    public partial class InlineShape { }
    public partial class Shape { }
    public partial class Chart { }
    public partial class Series { }
    public partial class Rectangle { }
    public partial class Version { }
}
