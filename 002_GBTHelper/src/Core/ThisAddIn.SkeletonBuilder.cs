using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
    }
}
