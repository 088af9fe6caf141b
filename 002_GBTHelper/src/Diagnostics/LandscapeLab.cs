/*
 * Declares three private string constants, a prefix and two style names, visible to every part of
 * the partial LandscapeLab class.
 */
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private const string BoxPrefix = "GBTHelper横排书眉页码";
        private const string DocumentNumberStyle = "GBalritro_文件编号";
        private const string BodyStyle = "GBalritro_标准正文";
    }
}
