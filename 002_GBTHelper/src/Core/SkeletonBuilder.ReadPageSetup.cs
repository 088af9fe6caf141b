/*
 * Reads the page geometry of a document's first section through late-bound dynamic calls and
 * returns it as a float array, or null after logging when any read fails.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static float[] ReadPageSetup(object doc)
        {
            try
            {
                // Sections is indexed from 1, so this is the first section; only its page setup is
                // read.
                dynamic ps = ((dynamic)doc).Sections[1].PageSetup;
                // Nine slots in the fixed order ApplyCoverPageSetup reads; orientation is stored as
                // a float in the last slot.
                return new float[]
                {
                    Convert.ToSingle(ps.PageWidth), Convert.ToSingle(ps.PageHeight),
                    Convert.ToSingle(ps.TopMargin), Convert.ToSingle(ps.BottomMargin),
                    Convert.ToSingle(ps.LeftMargin), Convert.ToSingle(ps.RightMargin),
                    Convert.ToSingle(ps.HeaderDistance), Convert.ToSingle(ps.FooterDistance),
                    Convert.ToSingle(ps.Orientation)
                };
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：读取模板页面设置失败（沿用当前设置）：" + ex.Message);
                // Any failure gives null rather than a partly filled array or an exception.
                return null;
            }
        }
    }
}
