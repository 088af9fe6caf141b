/*
 * Writes one annex into the document through the shared app object by calling the prose,
 * clause-heading, table and figure helpers in a fixed sequence, so the sentences that cite table
 * 1, table 2 and figure 1 stay next to what they cite.
 */
namespace GBTHelper.Diagnostics
{
    // 真实工程内容体检（RealDocLab）。

    internal static partial class RealDocLab
    {
        private static void BuildAnnex(dynamic app, object doc, string preamble, string title)
        {
            Prose(app, string.Empty, "GBalritro_附录标识");
            Prose(app, preamble, "GBalritro_附录前");
            Prose(app, title, "GBalritro_附录标题");
            Clause1(app, "试验步骤");
            Prose(app, Para(5));
            Prose(app, "按本附录给出的条件测定，结果记入表 1。");
            // The sentences before and after this call cite table 1 and table 2, so the two
            // AddTable calls must keep their order relative to that text.
            AddTable(app);
            Prose(app, "平行试验结果见表 2。");
            AddTable(app);
            Prose(app, "装置连接方式如图 1 所示。");
            AddFigure(app);
            Clause1(app, "数据处理");
            Clause2(app, "计算");
            Prose(app, "按本文件 5.2 的规定计算，保留三位有效数字。");
            Clause2(app, "判定");
            Prose(app, "两次平行测定结果的绝对差值不大于 0.5 % 时，以算术平均值作为测定结果。");
            Clause3(app, "复检");
            Prose(app, "超过允许差时应重新取样复检，复检结果仍不符合要求的判为不合格。");
        }
    }
}
