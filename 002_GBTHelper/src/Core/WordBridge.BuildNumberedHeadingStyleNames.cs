/*
 * Builds the fixed list of numbered heading style names: two chapter names first, then a pair of
 * names for each zone and level.
 */
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Linq;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static string[] BuildNumberedHeadingStyleNames()
        {
            string[] levels = { "一级", "二级", "三级", "四级", "五级" };
            string[] zones = { Prefix, "GBalritro_引言", "GBalritro_附录" };
            // The capacity matches the final count: 2 plus 3 zones times 5 levels times 2 gives 32
            // names.
            var names = new List<string>(2 + zones.Length * levels.Length * 2);
            names.Add("GBalritro_章标题");
            names.Add("GBalritro_附录章标题");
            foreach (string zone in zones)
                foreach (string level in levels)
                {
                    // The 条标题 name comes first, and its 无标题 partner directly follows.
                    names.Add(zone + level + "条标题");
                    names.Add(zone + level + "无标题");
                }
            return names.ToArray();
        }
    }
}
