/*
 * Writes a fixed sample body for a Chinese-language standard by calling helpers through the
 * dynamic app object, one after another, for headings, paragraphs, tables, figures, a formula, a
 * note and an example. No call receives a position, so the layout of the body rests entirely on
 * the order of these calls.
 */
using System.IO.Compression;

namespace GBTHelper.Diagnostics {
    internal static partial class RealDocLab {
        private static void BuildBody(dynamic app, dynamic doc) {
            Chapter(app, "范围");
            Prose(app, Para(0));
            Prose(app, Para(1));

            Chapter(app, "规范性引用文件");
            Prose(app, "下列文件中的内容通过文中的规范性引用而构成本文件必不可少的条款。");
            // Reference entries pass a named style as the second argument, while plain paragraphs
            // use the one-argument form.
            Prose(app, "GB/T 601 化学试剂 标准滴定溶液的制备", "GBalritro_参考文献条目");
            Prose(app, "GB/T 6682 分析实验室用水规格和试验方法", "GBalritro_参考文献条目");

            Chapter(app, "术语和定义");
            Prose(app, "下列术语和定义适用于本文件。");
            // Each term line uses the 术语条一 style and the line after it the 术语条二 style, so each
            // pair must stay adjacent and in this order.
            Prose(app, "批 batch", "GBalritro_术语条一");
            Prose(app, "在同一生产周期内，采用相同原料和工艺连续生产出的质量均一的一组产品。", "GBalritro_术语条二");
            Prose(app, "型式检验 type inspection", "GBalritro_术语条一");
            Prose(app, "对产品质量进行全面考核的检验，通常在工艺变更或周期核查时进行。", "GBalritro_术语条二");

            Chapter(app, "要求");
            Clause1(app, "外观与感官");
            Prose(app, Para(2));
            Prose(app, Para(3));

            Clause2(app, "色泽");
            Prose(app, Para(4));
            Clause2(app, "状态");
            Prose(app, "产品应为均匀粉末，无结块、无肉眼可见的外来杂质。");

            Prose(app, "检验时取试样置于白色搪瓷盘内，在自然光下观察。");

            Clause1(app, "理化指标");
            // The text cites table 1 and table 2, but AddTable takes no number, so these
            // references hold only while the tables keep this order.
            Prose(app, "理化指标应符合表 1 的规定。");
            AddTable(app);
            Prose(app, "其中水分与细度的测定按表 2 进行。");
            AddTable(app);

            Clause1(app, "净含量");
            Prose(app, "单件产品的净含量允许短缺量应符合相关定量包装商品计量监督规定。");
            AddTable(app);

            Chapter(app, "试验方法");
            Clause1(app, "一般规定");
            Prose(app, "除另有说明外，所用试剂均为分析纯，试验用水为 GB/T 6682 规定的三级水。");

            Clause2(app, "仪器与设备");
            Prose(app, "高效液相色谱仪：配有紫外检测器；分析天平：感量 0.0001 g。");

            Clause3(app, "色谱条件");
            Prose(app, "流动相为甲醇与水按体积比 60∶40 混合，流速 1.0 mL/min，检测波长 254 nm。");
            Prose(app, "进样量 10 μL，柱温 30 ℃，理论塔板数应不低于 3000。");

            Clause2(app, "测定步骤");
            // Figures 1 and 2 are likewise cited by number, while AddFigure takes none.
            Prose(app, "按图 1 所示流程进行前处理。");
            AddFigure(app);
            Prose(app, "标准曲线的绘制见图 2。");
            AddFigure(app);

            Clause1(app, "结果计算");
            // The text cites formula (1) before OnFormula is called.
            Prose(app, "结果按式(1)计算，取两次平行测定结果的算术平均值。");
            OnFormula(app);
            Prose(app, "两次独立测定结果的绝对差值不应超过算术平均值的 10 %。");

            Note(app, "本方法检出限为 0.5 mg/kg，定量限为 1.5 mg/kg。");
            Example(app, "以某批样品为例，测得含量为 98.6 %，平行结果之差为 0.3 %。");
        }
    }
}
