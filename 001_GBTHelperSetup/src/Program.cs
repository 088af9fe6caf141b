/*
 * Picks one of three modes from the command line: a self-test that returns 0 on pass, a windowless
 * quiet uninstall, or the wizard, which /uninstall opens in uninstall mode. Flags are matched
 * case-insensitively.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GBTHelper.Setup
{
    internal static class Program
    {
        /// <summary>
        /// 无参数：安装向导。/uninstall：向导以卸载方式打开；/uninstall /quiet：不开窗口直接卸载（「程序和功能」里的两条命令）。
        /// /selftest 报告路径：释放到临时目录自测，报告写到该路径，通过返回 0。
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            int selfTest = Array.FindIndex(args, a => string.Equals(a, "/selftest", StringComparison.OrdinalIgnoreCase));
            if (selfTest >= 0)
            {
                // The report path is the argument after /selftest, or a fixed file in the temp
                // folder when /selftest is the last argument.
                string report = selfTest + 1 < args.Length ? args[selfTest + 1] : Path.Combine(Path.GetTempPath(), "GBTHelperSetup-selftest.txt");
                return Engine.SelfTest(report) ? 0 : 1;
            }

            bool uninstall = Has(args, "/uninstall");
            if (uninstall && Has(args, "/quiet"))
            {
                string dir = Engine.FindInstalledDir(null) ?? Ctx.PerUserDir;
                // Keeps the rule configuration, sends no step reports and never cancels.
                return Engine.Uninstall(dir, false, null, () => false).Success ? 0 : 1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new WizardForm(uninstall));
            return 0;
        }

        private static bool Has(string[] args, string flag)
        {
            return Array.Exists(args, a => string.Equals(a, flag, StringComparison.OrdinalIgnoreCase));
        }
    }
}
