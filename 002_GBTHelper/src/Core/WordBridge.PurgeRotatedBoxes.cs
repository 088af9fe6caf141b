/*
 * Deletes leftover rotated page-number boxes from a Word document through late-bound COM calls,
 * logging every failure instead of throwing.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 静默清理用户文档中遗漏的横排页码框。
        ///
        /// 只删除名字以 RotatedBoxPrefix 开头的 shape；
        /// 从后往前遍历 — Word Shapes 集合删除后 Index 错位。
        /// 失败不弹窗，走 Diag.Log 静默记录。
        /// </summary>
        private static void PurgeRotatedBoxes(dynamic doc)
        {
            try
            {
                try
                {
                    dynamic shapes = doc.Shapes;
                    // Count is read once before the loop; with three shapes, deleting shape 3
                    // leaves shapes 1 and 2 at the same indices.
                    int count = (int)shapes.Count;
                    for (int i = count; i >= 1; i--)
                    {
                        try
                        {
                            // A missing name becomes an empty string, which never matches the
                            // prefix; the ordinal comparison is case-sensitive.
                            var name = Convert.ToString(shapes[i].Name) ?? string.Empty;
                            if (name.StartsWith(RotatedBoxPrefix, StringComparison.Ordinal))
                            {
                                shapes[i].Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            // 个别 shape 名字/删除失败不影响其余
                            Diag.Log("静默忽略 [WordBridge.cs:清理正文横排框单个别失败]：" + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when doc.Shapes or its Count cannot be read, so no shape is
                    // examined.
                    Diag.Log("WordBridge：清理正文横排框失败：" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Only sees exceptions escaping the inner catch block, such as from its logging
                // call.
                Diag.Log("WordBridge：清理横排书眉页码框失败：" + ex.Message);
            }
        }
    }
}
