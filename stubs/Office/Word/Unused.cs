// Stand-in for Word's object model (Microsoft.Office.Interop.Word): types the add-in names only in using
// aliases (charts, window rectangles, version info). Not Word itself; they carry no members.
namespace Microsoft.Office.Interop.Word
{
    public partial class Chart { }
    public partial class Series { }
    public partial class Rectangle { }
    public partial class Version { }
}
