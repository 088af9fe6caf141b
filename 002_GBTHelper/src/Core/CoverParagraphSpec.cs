/*
 * Holds the chosen cover-paragraph line spacing, paragraph spacing, alignment and scope, and turns
 * them into a one-line summary. Describe builds that summary from the fields, using Pt for every
 * point value and AlignmentName for alignment.
 */
using System.Globalization;

namespace GBTHelper.Core
{
    /// <summary>
    /// 对话框决定好的"封面段落该是什么样"。
    /// <para>
    /// 它带两个取值：选中段落时，改的是用户选中的那几段；整页选中或光标在
    /// 封面里时，改的是整张封面首页——第一页只有封面本身，选「全文」就等同于
    /// 这一页。两种情况复用同一组字段。
    /// </para>
    /// </summary>
    internal sealed class CoverParagraphSpec
    {
        /// <summary>
        /// The rule codes run 0 to 4, but Describe's default branch catches 4 and any unknown value
        /// as a fixed spacing.
        /// </summary>
        public const int RuleSingle = 0;
        public const int RuleOneAndHalf = 1;
        public const int RuleDouble = 2;
        public const int RuleAtLeast = 3;
        public const int RuleExactly = 4;

        /// <summary>行距类型，对应上面的 Rule* 常量。</summary>
        public int LineSpacingRule = RuleExactly;

        /// <summary>行距值，只有「最小值」和「固定值」会用到，单位是磅。其余类型忽略它。</summary>
        public float LineSpacingPt = 12f;

        /// <summary>
        /// Both default to 0 and are always printed, so the summary still reads "0 磅" when nothing
        /// is added.
        /// </summary>
        public float SpaceBeforePt;
        public float SpaceAfterPt;

        /// <summary>为 true 时改的是整张封面首页，否则只改选中段落。</summary>
        public bool WholeCover;

        /// <summary>
        /// 对齐方式，复用 Word 的枚举值。-1 表示"不碰它"——没有默认值可选、
        /// 也不想改时就传 -1，而不是继承一个自己并不了解的当前值。
        /// </summary>
        public int Alignment = -1;

        /// <summary>
        /// 按钮要显示的、给人看的说明。把"我会怎么改"这行字摆出来，
        /// 用户按下按钮之前就知道结果是什么，不用赌。
        /// </summary>
        public string Describe()
        {
            string spacing;
            switch (LineSpacingRule)
            {
                case RuleSingle:     spacing = "单倍行距"; break;
                case RuleOneAndHalf: spacing = "1.5 倍行距"; break;
                case RuleDouble:     spacing = "2 倍行距"; break;
                case RuleAtLeast:    spacing = "最小值 " + Pt(LineSpacingPt); break;
                default:             spacing = "固定值 " + Pt(LineSpacingPt); break;
            }

            // With the defaults, the full result is "固定值 12 磅，段前 0 磅，段后 0 磅（只改了选中段落）".
            string text = spacing
                + "，段前 " + Pt(SpaceBeforePt)
                + "，段后 " + Pt(SpaceAfterPt);

            // -1 表示"不碰对齐"，这时说明里不提对齐。
            if (Alignment >= 0)
            {
                text += "，" + AlignmentName(Alignment);
            }

            // The scope note is always appended last.
            return text + (WholeCover ? "（已应用到封面首页）" : "（只改了选中段落）");
        }

        /// <summary>带单位的磅值；最多小数点后一位，不让 0.166666 之类的数露出来。</summary>
        internal static string Pt(float value)
        {
            // Invariant culture keeps a dot as the separator in every locale; 0.166666 becomes
            // "0.2 磅" and 12 becomes "12 磅".
            return value.ToString("0.#", CultureInfo.InvariantCulture) + " 磅";
        }

        internal static string AlignmentName(int alignment)
        {
            switch (alignment)
            {
                case 0:  return "左对齐";
                case 1:  return "居中";
                case 2:  return "右对齐";
                case 3:  return "两端对齐";
                // Values above 3 reach this branch, because Describe only filters out negatives.
                default: return "保持原样";
            }
        }
    }
}
