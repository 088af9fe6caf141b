/*
 * Finds the paragraph holding a fixed marker text and sets its range to 黑体 at 16 points. Each
 * host-specific call has its own try block, so hosts lacking a member log it and carry on with the
 * remaining settings.
 */
using System;
using System.IO.Compression;
using WordTools = Microsoft.Office.Tools.Word;
using GBTHelper.Rules;


namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void ApplyBodyNameFormat(dynamic doc)
        {
            try
            {
                int index = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);
                // Word paragraph indexes start at 1, so zero or less means not found and the
                // document is left untouched.
                if (index <= 0) return;
                dynamic nameRange = doc.Paragraphs[index].Range;
                try
                {
                    // Clearing first drops inherited character formatting, so only the font name
                    // and size set below remain.
                    nameRange.ClearFormatting();
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [SkeletonBuilder.cs:1447 WPS 等宿主可能不提供 ClearFormatting：随后显式写字体字号兜底]：" + ex.Message);
                }
                nameRange.Font.Name = "黑体";
                try
                {
                    nameRange.Font.NameFarEast = "黑体";
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [SkeletonBuilder.cs:1457 个别宿主没有 NameFarEast 槽位，Name 已覆盖西文]：" + ex.Message);
                }
                // 16 points is the 三号 size named in the log.
                nameRange.Font.Size = 16f;
                Diag.Log("SkeletonBuilder：正文页名称行已按「三号黑体」归一");
            }
            catch (Exception ex)
            {
                // Any failure is logged here rather than thrown to the caller.
                Diag.Log("SkeletonBuilder：正文页名称行格式归一失败：" + ex.Message);
            }
        }
    }
}
