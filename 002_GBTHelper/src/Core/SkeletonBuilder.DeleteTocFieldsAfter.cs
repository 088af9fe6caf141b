/*
 * Deletes the Word tables of contents that start at or after a character position, using
 * late-bound COM calls, and returns how many were removed. Failures are logged rather than thrown.
 */
using System;
using System.Linq;
using Microsoft.Office.Tools;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {

        private static int DeleteTocFieldsAfter(dynamic doc, int position)
        {
            int cnt = 0;
            try
            {
                var toc = doc.TablesOfContents;
                int total = Convert.ToInt32(toc.Count);
                // Iterating from the last index down keeps the 1-based indices of unchecked items
                // stable as items are deleted.
                for (int i = total; i >= 1; i--)
                {
                    try
                    {
                        // A table that starts exactly at position is deleted too.
                        if (Convert.ToInt32(toc[i].Range.Start) >= position)
                        {
                            toc[i].Delete();
                            cnt++;
                        }
                    }
                    catch (Exception ex) { Diag.Log("SkeletonBuilder：删除第 " + i + " 个目录域失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：枚举目录域失败：" + ex.Message); }
            // If enumeration fails, the count so far is returned, possibly zero.
            return cnt;
        }
    }
}
