/*
 * Connects the add-in to its host: Initialize takes the host's Word Application and publishes this
 * instance through Globals, and the Startup handler logs, hooks application events on that
 * Application and starts a background update check. The host gets the ribbon from
 * CreateRibbonExtensibilityObject, and Shutdown only writes a log line.
 */
using System;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper
{
    /// <summary>
    /// 加载项入口：宿主（Word / WPS 的 VSTO 运行时）创建它、交给它 Application、触发 Startup，
    /// 并向它索取功能区。
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Word.Application Application;

        public ThisAddIn()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        protected override void Initialize()
        {
            Application = GetHostItem<Word.Application>(typeof(Word.Application), "Application");
            Globals.ThisAddIn = this;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Diag.Log("ThisAddIn：加载项启动，宿主=" + Core.WordBridge.HostName + "，版本 " + Update.UpdateService.CurrentVersion);
            Core.WordBridge.HookApplicationEvents(Application);
            // 启动后在后台查一次升级，有新版本时在界面线程弹提示窗。
            if (System.Threading.SynchronizationContext.Current == null)
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            // FromCurrentSynchronizationContext throws when no context is installed, which is why
            // one is set just above. The continuation then runs on this thread, and a null result
            // means CheckInBackground found nothing to show.
            System.Threading.Tasks.Task.Run(() => Update.UpdateService.CheckInBackground())
                .ContinueWith(t => { if (t.Result != null) Update.UpdateToastForm.ShowFor(null, t.Result); },
                    System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            Diag.Log("ThisAddIn：加载项关闭");
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new GBTHelperRibbon();
        }
    }

    internal static partial class Globals
    {
        internal static ThisAddIn ThisAddIn;
    }
}
