/*
 * Reads each table's start and end positions into the snapshot's TableRanges list, keeping the
 * table object and its 1-based position; one unreadable table is logged and skipped, while a
 * failure reaching the Tables collection or its Count adds nothing and logs once.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 打开文档的只读快照：一次性收集各类对象的"区间"，供按 Start 升序游标法批处理使用。
    /// 
    /// 为什么要这个类：
    ///   早期实现大量写 "对第 N 个对象 SetRange；执行格式化"，N 次调用里句柄缓存可能
    ///   失效/索引隐式重算，COM 偶发异常直接中断整个批处理。改为快照 + 按 Start 升序
    ///   游标法后，每个对象只被访问一次（恒正向推进），枚举句柄读 Start/End 拿到纯 int
    ///   全部存起来即关闭；随后改格式全程不碰文档枚举句柄。
    /// 
    ///   本类只做读取，绝不修改文档。快照在拿到后逐对象独立 try/catch，个别对象读取
    ///   异常只跳过该对象（并记录诊断），不影响其余对象读取。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// 枚举表格：document.Tables[i].Range.Start/End + 保留表格句柄（后期改格式需要这个句柄）。
        /// </summary>
        private static void CaptureTableRanges(dynamic document, DocSnapshot snapshot)
        {
            try
            {
                dynamic tables = document.Tables;
                int count = (int)tables.Count;
                // Word collections are 1-based, so i runs from 1 to count and is stored as Index.
                for (int i = 1; i <= count; i++)
                {
                    try
                    {
                        dynamic tbl = tables[i];
                        dynamic range = tbl.Range;
                        // Start and End become plain ints now so later passes compare numbers,
                        // while TableObject stays live for formatting.
                        var tr = new TableRange
                        {
                            Start = (int)range.Start,
                            End = (int)range.End,
                            Index = i,
                            TableObject = tbl
                        };
                        // Entries keep enumeration order; nothing is sorted here.
                        snapshot.TableRanges.Add(tr);
                    }
                    catch (Exception ex)
                    {
                        // A failed table gets no entry, so stored Index values can skip numbers,
                        // and later tables are still read.
                        Diag.Log("DocSnapshot：读取第 " + i + " 张表区间失败：" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：枚举表格失败（表格归属不可用）：" + ex.Message);
            }
        }
    }
}
