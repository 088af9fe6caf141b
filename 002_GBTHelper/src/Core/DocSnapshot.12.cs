using GBTHelper.Core;
using WordBridge;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
    }
}
