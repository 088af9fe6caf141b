/*
 * Two private helpers: one returns the name of the first shape in a Word document whose name
 * starts with BoxPrefix, the other reads a positive integer from an environment variable; both log
 * failures through Diag.Log and return null or the fallback rather than throwing.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private const string BoxPrefix = "GBTHelper横排书眉页码";

        /// <summary>返回文档中第一个名称以 BoxPrefix 开头的形状名；找不到或出错时返回 null。</summary>
        private static string FirstBoxName(dynamic doc)
        {
            try
            {
                var shapes = doc.Shapes;
                // Word collections are 1-based, so the index runs from 1 through Count inclusive.
                for (int i = 1; i <= (int)shapes.Count; i++)
                {
                    // With a try around each shape, an unreadable shape is logged and skipped, and
                    // the scan goes on.
                    try
                    {
                        string name = Convert.ToString(shapes[i].Name) ?? string.Empty;
                        if (name.StartsWith(BoxPrefix, StringComparison.Ordinal)) return name;
                    }
                    catch (Exception ex) { Diag.Log("LandscapeLab：读形状名失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：找框名失败：" + ex.Message); }
            return null;
        }

        /// <summary>读取环境变量整数；缺失、无法解析或非正数时返回 fallback。</summary>
        private static int LabInt(string name, int fallback)
        {
            try
            {
                string value = Environment.GetEnvironmentVariable(name);
                int parsed;
                // Zero or negative values such as "0" or "-5" return fallback, like missing or
                // non-numeric text.
                if (!string.IsNullOrEmpty(value) && int.TryParse(value, out parsed) && parsed > 0)
                    return parsed;
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：读环境变量 " + name + " 失败：" + ex.Message); }
            return fallback;
        }
    }
}
