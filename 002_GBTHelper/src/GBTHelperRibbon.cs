/*
 * Serves the ribbon callbacks of a COM add-in. It returns the ribbon XML from an embedded resource
 * and an icon for each control id. On load it keeps the IRibbonUI and then reads environment
 * variables that can switch to a tab and fire an automatic action on Windows Forms timers.
 * WaitForDocument polls the host for its active document until one appears or the time limit runs
 * out.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Ui;
using Microsoft.Office.Core;
using stdole;
using Timer = System.Windows.Forms.Timer;

namespace GBTHelper
{
    /// <summary>
    /// 标准助手的 Ribbon 入口。宿主是 WPS 还是 Word 由 <see cref="WordBridge"/> 在运行时判定，
    /// 本类只负责功能区的回调转发，不持有对宿主的编译期引用。
    /// </summary>
    [ComVisible(true)]
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Assigned only in OnRibbonLoad; while it is null, tab activation is skipped.
        /// </summary>
        private IRibbonUI _ribbonUi;
        private Timer _autoRunTimer;          // 自动验收计时器，须保持强引用以防回收
        private Timer _activateTimer;         // 自动激活选项卡计时器
        private int _activateTicks;           // 激活计时器重试次数

        /// <summary>
        /// 后台任务进行中的互斥标记。
        /// </summary>
        private static bool _busy;

        /// <summary>
        /// 等待宿主装载文件的最长时间（秒）。
        /// </summary>
        private const int WaitForDocumentTimeoutSeconds = 90;

        #region IRibbonExtensibility

        /// <summary>
        /// 按功能区控件 id 取图标。
        /// </summary>
        public IPictureDisp GetRibbonImage(IRibbonControl control)
        {
            try
            {
                // A null control passes a null id to RibbonIcons.Get. Any failure is logged and
                // null is returned, so the host gets no image instead of an exception.
                return PictureConverter.ToPictureDisp(RibbonIcons.Get(control == null ? null : control.Id));
            }
            catch (Exception ex)
            {
                Diag.Log("GetRibbonImage：绘制图标失败：" + ex.Message);
                return null;
            }
        }

        public string GetCustomUI(string ribbonID)
        {
            string xml = EmbeddedResources.ReadText("GBTHelperRibbon.xml");
            Diag.Log("GetCustomUI：宿主索取功能区定义，ribbonID=" + ribbonID
                + "，已返回 " + xml.Length + " 字符");
            return xml;
        }

        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            _ribbonUi = ribbonUI;
            Diag.Log("OnRibbonLoad：功能区已装载，「标准助手」选项卡可用；宿主=" + WordBridge.HostName);
            Diag.Log("OnRibbonLoad：环境探针 AUTORUN=" + (Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN") ?? "<空>")
                + "，ACTIVATE_TAB=" + (Environment.GetEnvironmentVariable("GBTHELPER_ACTIVATE_TAB") ?? "<空>"));
            // Both steps read their own environment variables; when neither is set, loading ends
            // here.
            ActivateTabFromEnvironment();
            ScheduleAutoRun();
        }

        /// <summary>
        /// 验收用：按环境变量切换到指定的功能区选项卡。
        /// 默认选项卡不一定是我们的「标准助手」，回归必须能直接落在它上面。
        /// 激活请求可能丢失，故装载完成后按 400 毫秒间隔数次重试。
        /// </summary>
        private void ActivateTabFromEnvironment()
        {
            string tabId = Environment.GetEnvironmentVariable("GBTHELPER_ACTIVATE_TAB");
            if (String.IsNullOrEmpty(tabId) || _ribbonUi == null)
            {
                return;
            }
            TryActivateTab(tabId);
            Diag.Log("OnRibbonLoad：已按环境变量激活选项卡 " + tabId);
            // The counter is reset before the timer starts, so ticks are counted from zero.
            _activateTicks = 0;
            _activateTimer = new Timer();
            _activateTimer.Interval = 400;
            _activateTimer.Tick += delegate
            {
                _activateTicks++;
                // Ticks 1 to 3 retry and tick 4 stops the timer. With the immediate call above,
                // that makes four attempts over about 1.6 seconds.
                if (_activateTicks >= 4)
                {
                    _activateTimer.Stop();
                    _activateTimer.Dispose();
                    // Clearing the field after Dispose leaves no reference to a disposed timer.
                    _activateTimer = null;
                    return;
                }
                TryActivateTab(tabId);
            };
            _activateTimer.Start();
        }

        private void TryActivateTab(string tabId)
        {
            // Errors are logged and swallowed so a failed activation never escapes into the timer
            // tick or OnRibbonLoad.
            try { if (_ribbonUi != null) { _ribbonUi.ActivateTab(tabId); } }
            catch (Exception ex) { Diag.Log("激活选项卡失败：" + ex.Message); }
        }

        /// <summary>
        /// 验收用：若设置了 GBTHELPER_AUTORUN，则在功能区装载后延时自动触发该动作。
        /// 可选：GBTHELPER_AUTORUN_DELAY=秒数（默认 5）。
        /// </summary>
        private void ScheduleAutoRun()
        {
            string action = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN");
            if (String.IsNullOrEmpty(action))
            {
                return;
            }
            int delayMs = 5000;
            string delayEnv = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_DELAY");
            int delaySeconds;
            // A missing, non-numeric, zero or negative value keeps the 5000 ms default; for
            // example "12" gives 12000 ms.
            if (!String.IsNullOrEmpty(delayEnv) && Int32.TryParse(delayEnv, out delaySeconds) && delaySeconds > 0)
            {
                delayMs = delaySeconds * 1000;
            }

            // Integer division, so the log shows whole seconds.
            Diag.Log(String.Format("AutoRun：将在 {0} 秒后执行「{1}」", delayMs / 1000, action));
            _autoRunTimer = new Timer();
            _autoRunTimer.Interval = delayMs;
            _autoRunTimer.Tick += delegate
            {
                // The timer is stopped first, so the action runs only once even though Tick would
                // otherwise repeat.
                _autoRunTimer.Stop();
                _autoRunTimer.Dispose();
                _autoRunTimer = null;
                // The full exception, not just its message, is logged.
                try { RunAutoAction(action); }
                catch (Exception ex) { Diag.Log("AutoRun：执行失败：" + ex); }
            };
            _autoRunTimer.Start();
        }

        #endregion

        #region 文档准备

        /// <summary>
        /// 取当前文档；开机刚启动、或云端文档正在下载时，文档对象会迟几秒才就绪。
        /// </summary>
        private static object WaitForDocument()
        {
            // 90 × 1000 / 500 = 180 tries at 500 ms each.
            int tries = (WaitForDocumentTimeoutSeconds * 1000) / 500;  // 按总时限换算，保证宽限期大致是承诺值
            for (int i = 0; i < tries; i++)
            {
                dynamic doc = null;
                try { doc = WordBridge.ActiveDocument(); }
                catch { doc = null; }

                if (doc != null)
                {
                    return doc;
                }
                // This blocks the calling thread. If no document appears, null comes back after
                // about 90 seconds.
                Thread.Sleep(500);
            }
            return null;
        }

        #endregion
    }
}
