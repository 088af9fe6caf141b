namespace GBTHelper.Rules
{
    /// <summary>
    /// Static holder with no members so far.
    /// </summary>
    internal static partial class FixEngine
    {
    }
}
