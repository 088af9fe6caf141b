/*
 * Enumerates the kinds of formula object that classifying a formula paragraph can report.
 */
namespace GBTHelper.Core
{
    /// <summary>公式段落里公式对象的种类（<see cref="WordBridge.ClassifyFormula"/>）。</summary>
    internal enum FormulaKind
    {
        None,
        Unknown,
        OMath,
        EqField,
        Ole,
        Picture
    }
}
