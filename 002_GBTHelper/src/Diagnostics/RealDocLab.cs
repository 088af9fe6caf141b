/*
 * Adds one private static string field to the partial RealDocLab class.
 */
namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        /// <summary>
        /// Static, so shared by every part of the class; null until assigned.
        /// </summary>
        private static string _figurePath;
    }
}
