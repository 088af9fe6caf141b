using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 「Word 文档操作」层的防炸底座。
    ///
    /// 插件最大的历史风险（见经验教训第 3、4 节）：
    ///   (a) activeDoc 或 Selection 任一环节抛 COM 异常，未捕获的非托管异常会把 Word
    ///       连同插件一起拉崩——之前的「字体丢失」「整篇变红」全是这里打穿的。
    ///   (b) 文档处于保护视图 / 用户自定义保护时写入会报 Word 内部错误 5285，
    ///       而且是会话级状态，手动把文档从 ro 置 false 没用。
    ///
    /// 这里把两点收口：凡是「接触 Word 文档对象模型」的代码，都必须先过这一关。
    /// Core 不直接碰 Word 程序集（那在 VSTO 应用层生成），所以这里接收 dynamic，
    /// 做得再怎么磨人也比裸调 COM 安全。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 写入前的闸门：没开文档 / 只读 / 受保护，全部拦在这里，
        /// 不让任何一次改样式/改字段/插域/关阅读视图在这些状态下出现。
        /// </summary>
        public static bool EnsureWritable(dynamic doc, out string error)
        {
            // Error stays null only when true is returned; every false path sets a message.
            error = null;
            // A null doc is refused before any dynamic member access.
            if (doc == null)
            {
                error = "当前没有打开的文档。";
                return false;
            }

            try
            {
                // The cast sits inside the try, so a throwing or non-bool ReadOnly is only logged
                // and the protection check still decides.
                if ((bool)doc.ReadOnly)
                {
                    error = "这份文档是只读打开的，插件写不进去。\r\n\r\n请先另存一份（或取消只读属性）再操作。";
                    Diag.Log("WordBridge：文档只读，已拒绝写操作");
                    return false;
                }
            }
            catch (Exception e)
            {
                // ReadOnly 某些宿主下也可能抛异常；拿不到就继续判保护状态。
                Diag.Log("WordBridge：读取 ReadOnly 失败（继续判断保护状态）：" + e.Message);
            }

            // Reached when ReadOnly is false or unreadable.
            if (!IsProtected(doc))
                return true;

            // 受保护的文档，插件无权自己解除——解除是用户的选择，不是我们的。
            error = "这份文档处于保护状态（" + DescribeProtection(doc) + "），插件不做任何解锁。\r\n\r\n" +
                    "请先自行解除：审阅 → 限制编辑 → 停止保护，然后再点一次。";
            Diag.Log("WordBridge：文档受保护（" + DescribeProtection(doc) + "），已拒绝写操作");
            return false;
        }
    }
}
