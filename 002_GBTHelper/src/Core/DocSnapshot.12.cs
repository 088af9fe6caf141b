using GBTHelper.Core;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
    }
}
