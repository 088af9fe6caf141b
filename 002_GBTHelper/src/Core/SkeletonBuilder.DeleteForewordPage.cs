/*
 * Four entry points for deleting a document section each pass the document, the section's Chinese
 * label and an array of one or more name strings to DeleteElementPage. They return its result flag
 * and pass its message straight out.
 */
using GBTHelper.Core;
using System.IO.Compression;
using System.Windows.Forms;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Core;

namespace GBTHelper.Core
{
    /// <summary>
    /// 骨架工作簿构建器单元
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 工作簿前言删除功能入口函数
        /// </summary>
        public static bool DeleteForewordPage(dynamic doc, out string message)
        {
            // The foreword's one name is the combined foreword/introduction string.
            return DeleteElementPage(doc, "前言", new string[] { "GBalritro_前言、引言标题" }, out message);
        }

        /// <summary>
        /// 工作簿引言删除功能入口函数
        /// </summary>
        public static bool DeleteIntroPage(dynamic doc, out string message)
        {
            // Only this entry point passes two names: the introduction's own, then the combined
            // one the foreword also uses.
            return DeleteElementPage(doc, "引言", new string[] { "GBalritro_引言标题", "GBalritro_前言、引言标题" }, out message);
        }

        /// <summary>
        /// 工作簿参考文献删除功能入口函数
        /// </summary>
        public static bool DeleteBibliographyPage(dynamic doc, out string message)
        {
            // The label is the Chinese for bibliography.
            return DeleteElementPage(doc, "参考文献", new string[] { "GBalritro_参考文献标题" }, out message);
        }

        /// <summary>
        /// 工作簿索引删除功能入口函数
        /// </summary>
        public static bool DeleteIndexPage(dynamic doc, out string message)
        {
            // The label is the Chinese for index.
            return DeleteElementPage(doc, "索引", new string[] { "GBalritro_索引标题" }, out message);
        }
    }
}
