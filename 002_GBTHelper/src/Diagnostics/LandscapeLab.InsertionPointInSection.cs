/*
 * Probes one-character ranges from a section's start for a position that reports belonging to that
 * section, else returns the section start.
 */
using System;
namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private static int InsertionPointInSection(dynamic doc, int sectionIndex)
        {
            try
            {
                dynamic r = doc.Sections[sectionIndex].Range;
                int start = (int)r.Start;
                int end = (int)r.End;
                // Probes at most 200 positions; e.g. start 50, end 60 probes 50 to 59.
                for (int i = start; i < Math.Min(end, start + 200); i++)
                {
                    try
                    {
                        int e = Math.Min(i + 1, end);
                        if (e > i && Convert.ToInt32(doc.Range(i, e).Sections[1].Index) == sectionIndex) return i;
                    }
                    catch (Exception ex) { Diag.Log("LandscapeLab：探节内位置失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：取节内插入点失败：" + ex.Message); }
            // This fallback is outside the try, so an invalid index throws here.
            return (int)doc.Sections[sectionIndex].Range.Start;
        }
    }
}
