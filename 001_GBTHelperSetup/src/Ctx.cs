/*
 * Holds the setup program's fixed data and derives each path from shell folders every time a
 * property is read, so nothing is cached and each read reflects the current user. The add-in's
 * data root under local app data also holds the setup log. The per-user, all-users and legacy
 * directories are the three places an install can live or be cleaned from.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace GBTHelper.Setup
{
    /// <summary>安装包的固定信息与各个目录。</summary>
    internal static class Ctx
    {
        /// <summary>安装包版本（本程序的程序集版本）。</summary>
        public static readonly string Version = typeof(Ctx).Assembly.GetName().Version.ToString();

        /// <summary>payload.zip 里要释放到安装目录的文件。</summary>
        public static readonly string[] PayloadFiles = { "GBTHelper.dll", "GBTHelper.dll.manifest", "GBTHelper.vsto" };

        /// <summary>扫描 Word 注册表时用的 Office 版本号，新的在前。</summary>
        public static readonly string[] OfficeVersions = { "16.0", "15.0", "14.0" };

        /// <summary>
        /// Reports whether the current Windows identity is in the built-in Administrators role; any
        /// failure to query the token counts as not admin.
        /// </summary>
        public static bool IsAdmin
        {
            get
            {
                try
                {
                    using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                        return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch { return false; }
            }
        }

        /// <summary>加载项自己的数据目录（gbthelper.log、templates、config、export、update 都在这里）。</summary>
        public static string UserDataRoot
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GBTHelper"); }
        }

        /// <summary>安装日志，向导的详情区显示的也是它。</summary>
        public static string LogPath
        {
            get { return Path.Combine(UserDataRoot, "setup.log"); }
        }

        /// <summary>为本机所有用户安装时的目录。</summary>
        public static string DefaultProgramDir
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // When the Program Files folder can't be resolved, the all-users location falls
                // back to the common application data folder, so the result still ends in a
                // GBTHelper subfolder.
                if (string.IsNullOrEmpty(root)) root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(root, "GBTHelper");
            }
        }

        /// <summary>仅为当前用户安装时的目录。</summary>
        public static string PerUserDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "GBTHelper"); }
        }

        /// <summary>旧版安装程序放程序文件的目录，新版安装时清掉。</summary>
        public static string LegacyInstallDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GBTHelper"); }
        }
    }
}
