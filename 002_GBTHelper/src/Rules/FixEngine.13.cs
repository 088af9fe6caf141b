namespace GBTHelper.Rules
{
    /// <summary>
    /// Static holder with no members so far.
    /// </summary>
    internal static class FixEngine
    {
    }
}
