/*
 * Builds filler text for simulated typing: Para joins two Base entries chosen from a seed, and
 * TermText picks one of five fixed term definitions.
 */
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    /// <summary>诊断工具：用户行为模拟器。</summary>
    internal static partial class UserSimulator
    {
        private static string Para(int seed)
        {
            // The double modulo keeps the index in range for negative seeds, e.g. seed -1 with
            // length 4 gives ((-1 % 4) + 4) % 4 = 3.
            string a = Base[((seed % Base.Length) + Base.Length) % Base.Length];
            // Offsetting by 3 picks a different second entry whenever Base has more than three
            // items.
            string b = Base[(((seed + 3) % Base.Length) + Base.Length) % Base.Length];
            return a + b;
        }

        private static string TermText(int seed)
        {
            string[] samples =
            {
                "氯化胆碱 choline chloride 一种季铵盐类化合物的总称，在本文件中指以氯化胆碱为主要有效成分的产品。",
                "有效期 shelf life 在规定贮存条件下，产品保持其质量要求的最长存放时间，自生产日期算起计。",
                "批 batch 在同一生产周期内，采用相同原料和工艺连续生产出的、质量均一的一组产品单元。",
                "出厂检验 delivery inspection 产品交付前由生产企业按本文件规定的项目对每批产品进行的检验。",
                "型式检验 type inspection 对产品质量进行全面考核的检验，通常在工艺变更或周期核查时进行。"
            };
            // Uses the same wrap, so any seed maps to a valid sample.
            return samples[((seed % samples.Length) + samples.Length) % samples.Length];
        }
    }
}
