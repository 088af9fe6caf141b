/*
 * Adds the rotated running header and page number to a landscape section, so they read correctly
 * when the page is turned. It works out the section index and the section's first page, decides
 * odd or even from the displayed number, and obtains one page anchor that both boxes share. Any
 * failure along the way is logged and the method returns without adding anything further.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void ApplyLandscapeHeaderFooter(dynamic doc, dynamic section, int pageNo)
        {
            // 横排页书眉、页码的放置方位 ——
            //   单数页码：页码靠下沿；
            //   双数页码：页码靠上沿；
            //   书眉贴右边、页码贴左边。
            try
            {
                // Stays 0 when the index cannot be read, and that 0 is still passed to both boxes.
                int sectionNo = 0;
                try
                {
                    sectionNo = Convert.ToInt32(section.Index);
                }
                catch (Exception exIdx)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:横排节号读取失败]：" + exIdx.Message);
                }

                // 本节页码：未给出时取本节起点所在页，无法读取则按第 1 页排
                if (pageNo <= 0)
                {
                    try
                    {
                        // A collapsed range at the section start gives the page on which the
                        // section begins, for example page 7.
                        int sectionStart = (int)section.Range.Start;
                        // 3 = wdActiveEndPageNumber
                        pageNo = Convert.ToInt32(doc.Range(sectionStart, sectionStart).Information(3));
                    }
                    catch (Exception exPg)
                    {
                        Diag.Log("WordBridge：横排节页码读取失败，按第 1 页排：" + exPg.Message);
                        pageNo = 1;
                    }
                }

                bool footerPageOdd = IsOddByDisplayedNumber(doc, pageNo);
                object locked = null;
                // Without an anchor neither box is added; the anchor object obtained here is
                // reused by both calls below.
                if (!TryPageAnchor(doc, pageNo, out locked))
                {
                    return;
                }

                // 文档里没有「文件编号」段时不排书眉，否则 STYLEREF 会打印红字错误
                bool hasDocNumber = false;
                try
                {
                    // A result above zero means the paragraph was found; a lookup error is treated
                    // as not found.
                    hasDocNumber = FindParagraph(doc, "GBalritro_文件编号", null) > 0;
                }
                catch (Exception exFind)
                {
                    Diag.Log("WordBridge：横排页检测文件编号段失败，按无编号处理 —— " + exFind.Message);
                }

                if (hasDocNumber)
                {
                    // Passing true builds the header box; passing false below builds the
                    // page-number box, which is added whether or not a header was.
                    AddRotatedFieldBox(doc, section, true, footerPageOdd, sectionNo,
                        "STYLEREF  GBalritro_文件编号  \\* MERGEFORMAT", locked, pageNo);
                }
                else
                {
                    Diag.Log("WordBridge：文档里没有「文件编号」段，横排页只排页码、不排书眉（否则 STYLEREF 会打印红字错误）");
                }

                AddRotatedFieldBox(doc, section, false, footerPageOdd, sectionNo,
                    "PAGE  \\* MERGEFORMAT", locked, pageNo);

                Diag.Log("WordBridge：横排节书眉页码已按旋转阅读排布（第 " + pageNo.ToString() + " 页，" +
                    (footerPageOdd ? "单数页靠下沿" : "双数页靠上沿") + "；书眉贴右边、页码贴左边）");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：横排页页眉页脚设置失败：" + ex.Message);
            }
        }
    }
}
